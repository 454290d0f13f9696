/*
 * Base for command-line actions that are found and created by reflection over the executing
 * assembly. GetAvailableActions creates an instance of every subclass in the assembly's modules.
 * GetAction creates a single action from a type name inside this namespace. Empty supplies a
 * shared action that does nothing, used when no name is given.
 */
using System;
using System.Collections;
using System.Reflection;

using NorsaVex.Compass.Setup.DataModel;

namespace NorsaVex.Compass.Setup.Controller.Commander
{
	public abstract class CLCommandAction
	{

		/// <summary>
		/// Cached instance returned by Empty, created on the first read and reused after that.
		/// </summary>
		private static CLCommandAction emptyAction;
		public abstract int Execute(CLParameterBase param);

		public static CLCommandAction Empty
		{
			get
			{
				if (emptyAction == null)
				{
					emptyAction = new EmptyAction();
				}
				return emptyAction;
			}
		}

		public static CLCommandAction[] GetAvailableActions()
		{
			ArrayList list = new ArrayList();
			Type baseType = typeof (CLCommandAction);
			Assembly ass = Assembly.GetExecutingAssembly();
			foreach (Module mod in ass.GetModules(false))
			{
				foreach (Type type in mod.GetTypes())
				{
					if (type.IsClass && type.IsSubclassOf(baseType))
					{
						// CreateInstance uses the parameterless constructor, so every subclass
						// needs one; EmptyAction is also found and created here.
						list.Add(ass.CreateInstance(type.FullName));
					}
				}
			}

			return (CLCommandAction[]) list.ToArray(typeof (CLCommandAction));
		}

		public static CLCommandAction GetAction(string assemblyName)
		{
			if (assemblyName == null || assemblyName == String.Empty)
			{
				return CLCommandAction.Empty;
			}
			else
			{
				Type baseType = typeof (CLCommandAction);
				Assembly ass = Assembly.GetExecutingAssembly();
				
				// The name is resolved relative to this class's namespace, so "Foo" becomes
				// NorsaVex.Compass.Setup.Controller.Commander.Foo; an unknown name or a type that
				// is not a CLCommandAction yields null.
				string fullname = baseType.Namespace + "." + assemblyName;

				return ass.CreateInstance(fullname) as CLCommandAction;
			}
		}

		#region internal Previleged Methods

		protected string GetRepositoryText(string key)
		{
			return CLTextRepository.Instance.GetTextDelegated(key);
		}
		#endregion
	}
	/// <summary>
	/// Returns 0 without any effect and displays as "(None)".
	/// </summary>
	class EmptyAction : CLCommandAction
	{
		public override int Execute(CLParameterBase param)
		{
			return 0;
		}
		public override string ToString()
		{
			return "(None)";
		}
	}
}
