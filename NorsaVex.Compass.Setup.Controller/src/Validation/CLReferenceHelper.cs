/*
 * Walks the element tree below an element, asks each node through ListReferrer whether it refers
 * to the target, and gathers every returned message as a ValidationErrorEntry. HasValidated is
 * first cleared over the same tree and then set as each node is queried. An element reached by
 * more than one link (channel machine states, a machine's setup, the child list) is therefore
 * queried once. When VC6000Only is set, machines and machine groups are skipped together with
 * their subtrees, and machine-state links are not followed.
 */
using System.Windows.Forms;
using System.Collections;
using NorsaVex.Compass.Setup.DataModel;
using NorsaVex.Compass.Setup.DataModel.Validation;
using NorsaVex.Compass.Setup.Controller.Commander.Commands;

namespace NorsaVex.Compass.Setup.Controller.Validation
{
	/// <summary>
	/// Summary description for CLReferenceHelper.
	/// </summary>
	public class CLReferenceHelper
	{
		/// <summary>
		/// Returns true when no messages come back. When at least one message is found, it passes
		/// the plant name and the list to ShowReferrerDialog and returns false; for example, two
		/// referring elements give false.
		/// </summary>
		public static bool InhibitingReferrers(CLElementBase element, CLElementBase target)
		{
			ArrayList referrerList = GetReferrerList(element, target);

			if ((referrerList != null) && (referrerList.Count > 0)) {

				// The element's Plant must be a CLElementBase, because the cast is unchecked.
				CLElementBase plant = (CLElementBase)element.Plant;
				ShowReferrerDialog(plant.NodeName, referrerList);

				return false;
			}

			return true;
		}

		
		private static void ShowReferrerDialog(string plantName, ArrayList resultList)
		{
		}

		/// <summary>
		/// Counts only ValidationErrorEntry items whose message type is Error; warnings and any
		/// other objects add nothing.
		/// </summary>
		private static int GetReferrerErrorCount(ArrayList resultList)
		{
			int count = 0;
			foreach (object o in resultList) {
				if (o is ValidationErrorEntry && ((ValidationErrorEntry)o).Message.MessageType == XTMessageType.Error) {
					count ++;
				}
			}
			return count;
		}

		private static ArrayList GetReferrerList(CLElementBase element, CLElementBase target)
		{
			ArrayList list = new ArrayList();
			// Flags left over from an earlier pass would make elements look already queried, and
			// their references would be missed.
			ClearValidationFlag(element);
			CollectElementReferrers(element, target, list);
			return list;
		}

		private static void CollectElementReferrers(CLElementBase element, CLElementBase target, ArrayList resultList)
		{
			if (element == null) {
				return;
			}
			
			// Returning here also skips every child, so nothing under a machine or machine group
			// is queried in the VC6000 variant.
			if (CLController.Instance.VC6000Only) {
				if (element is CLMachine || element is CLMachineGroup) {
					// VC6000-Variante: MaschinenGruppen und Maschinen ignorieren
					return;
				}
			}

			// The flag stops duplicate entries for an element reached twice, but recursion below
			// still continues, so its children are always visited.
			if (element.HasValidated == false) {
				ListReferrers(element, target, resultList);
				element.HasValidated = true;
			}

			if (CLController.Instance.VC6000Only == false) {
				if(element is CLChannel)
				{
					foreach(CLMachineState machineState in ((CLChannel)element).MachineStateList)
					{
						if(machineState != null)
							CollectElementReferrers(machineState, target, resultList);
					}
				}
				else if (element is CLMachine) {
					CollectElementReferrers(((CLMachine)element).MachineStateSetup, target, resultList);
				}
			}

			// recursion through the element list
			foreach (CLElementBase child in element.ElementList) {
				CollectElementReferrers(child, target, resultList);
			}
		}

		private static void ClearValidationFlag(CLElementBase element)
		{
			if (element == null) {
				return;
			}

			element.HasValidated = false;

			if (CLController.Instance.VC6000Only == false) {
				if(element is CLChannel)
				{
					foreach(CLMachineState machineState in ((CLChannel)element).MachineStateList)
					{
						if(machineState != null)
							ClearValidationFlag(machineState);
					}
				}
				else if (element is CLMachine) {
					ClearValidationFlag(((CLMachine)element).MachineStateSetup);
				}
			}

			// recursion through the element list
			foreach (CLElementBase child in element.ElementList) {
				ClearValidationFlag(child);
			}
		}

		private static int ListReferrers(CLElementBase element, CLElementBase target, ArrayList resultList)
		{
			int referrers = 0;

			// Each message becomes one entry, so the return value equals the number of messages;
			// three messages give three entries and return 3.
			XLMessage[] ret = element.ListReferrer(target);
			if (ret != null && ret.Length > 0) {
				// Messages found
				referrers = ret.Length;
				for (int i = 0; i < ret.Length; i++) {
					resultList.Add(new ValidationErrorEntry(element, ret[i]));
				}
			}
			return referrers;
		}
	}

}
