/*
 * Keeps the list of server definitions an OPC XML client works with and supports adding, removing
 * and finding them by name. It also writes debug messages tagged with the runtime class name and
 * the calling method.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using NorsaVex.Compass.OpcXmlClientLib;

namespace NorsaVex.Compass.DataCollector.DataCollector.OPCXml
{
	public class ClientDef
	{
		/// <summary>
		/// Holds ServerDef objects in insertion order, and GetServerDef returns the earliest one
		/// whose name matches.
		/// </summary>
		private ArrayList m_serverDefs = new ArrayList();

		public void AddServerDef(ServerDef serverDef)
		{
			m_serverDefs.Add(serverDef);
		}

		/// <summary>
		/// CleanUp runs on the given object before it is dropped from the list, so it runs even
		/// when that object was never added.
		/// </summary>
		public void RemoveServerDef(ServerDef serverDef)
		{
			serverDef.CleanUp();

			m_serverDefs.Remove(serverDef);
		}

		/// <summary>
		/// Compares names with ordinal, case-sensitive equality and returns null when nothing
		/// matches.
		/// </summary>
		public ServerDef GetServerDef(string PCName)
		{
			ServerDef[] serverDef = GetServerDefs();

			for (int i = 0; i < serverDef.Length; i++)
			{
				if (serverDef[i].Name == PCName)
					return serverDef[i];
			}

			return null;
		}

		/// <summary>
		/// Returns a new array, so callers can add or remove servers while looping over the result.
		/// </summary>
		public ServerDef[] GetServerDefs()
		{
		    return (ServerDef[]) m_serverDefs.ToArray(typeof (ServerDef));
		}

        /// <summary>
        /// Removes a fixed substring from the address and prefixes "{Online}", then formats the
        /// message with the runtime type name and the caller's name.
        /// </summary>
        protected void DebuggerProgress(string address, string mess, [CallerMemberName] string caller = "")
        {
            CompassDebugger.Debug(
                "{Online} " + address.Replace("7126 plus System Connection",
                    ""), "{0}.{1}(): {2}", GetType().Name, caller, mess);
        }
    }
}
