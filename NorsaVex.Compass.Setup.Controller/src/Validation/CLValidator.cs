/*
 * Validates an element tree before a save, before an update to the device, or on request, and
 * reports the findings in a CLMessageListDialog. Collection resets OPC errors through a command
 * and forces an update. It then clears the HasValidated flags and walks the tree, gathering three
 * kinds of finding: parameters with error codes, IVerifiable results and rule validations from
 * CLValidationProvider. The result list mixes ValidationErrorEntry and CLParameterBase items, so
 * the counting and dialog code handle both kinds. The children of a CLVC6000 are walked on
 * separate threads that share a synchronized wrapper of the list, and the caller waits until they
 * all finish.
 */
using System;
using System.Windows.Forms;
using System.Collections;
using NorsaVex.Compass.Setup.DataModel;
using NorsaVex.Compass.Setup.DataModel.Validation;
using NorsaVex.Compass.Setup.XmlTransmitter;
using NorsaVex.Compass.Setup.Controller.Commander.Commands;

namespace NorsaVex.Compass.Setup.Controller.Validation
{
	/// <summary>
	/// Summary description for CLValidator.
	/// </summary>
	public class CLValidator
	{
		/// <summary>
		/// With ignorable set, errors can be overridden by answering Yes; without it, only a
		/// warnings-only result can proceed.
		/// </summary>
		public static bool ValidateForSave(CLElementBase element, bool ignorable)
		{
			string caption =
				CLTextRepository.Instance.GetText("Message.Validation.Caption.Save");
			return ValidateSilent(element, false, ignorable, caption);
		}
		
		/// <summary>
		/// onlyOffline is true here, so active SMM modules are left out, and errors can never be
		/// overridden.
		/// </summary>
		public static bool ValidateForDevice(CLElementBase element)
		{
			string caption =
				CLTextRepository.Instance.GetText("Message.Validation.Caption.UpdateToDevice");
			return ValidateSilent(element, true, false, caption);
		}

		/// <summary>
		/// An empty list returns true without any dialog. Otherwise the result is true only when
		/// the user answers Yes, so errors with ignorable false always end in false behind an
		/// OK-only dialog.
		/// </summary>
		private static bool ValidateSilent(CLElementBase element, bool onlyOffline, bool ignorable, string caption)
        {

			ArrayList errorList = GetValdationErrorList(element, onlyOffline);

			if (errorList.Count == 0) {
				return true;
			}

			CLTextRepository text = CLTextRepository.Instance;

			string message;
			DialogButtons buttons = DialogButtons.Detail; // both cases
			MessageBoxIcon icon;
			// True only when no item counts as an error in GetValidationErrorCount, which means
			// every item is a ValidationErrorEntry carrying a non-Error message.
			bool showingWarnings = (GetValidationErrorCount(errorList) == 0);
			
			CLMessageListDialog dlg   = new CLMessageListDialog();
			foreach (object o in errorList) {
				if (o is ValidationErrorEntry) {
					ValidationErrorEntry e = o as ValidationErrorEntry;
					dlg.AddMessage(e.Element, e.Message);
				} else if (o is CLParameterBase) {
					CLParameterBase pb = o as CLParameterBase;
					XLMessage parameterMessage;
					// Reference parameters of Random type are listed as warnings; every other
					// parameter is listed as an error. The text comes from the parameter's
					// ErrorCode.
					if(o as CLReferenceParameter != null) {
						if((o as CLReferenceParameter).ReferenceType == EReferenceType.Random) {
							parameterMessage = new XLMessage(XTMessageType.Warning, text.GetEnumText(pb.ErrorCode));
						} else {
							parameterMessage = new XLMessage(XTMessageType.Error, text.GetEnumText(pb.ErrorCode));
						}
					} else {
						parameterMessage = new XLMessage(XTMessageType.Error, text.GetEnumText(pb.ErrorCode));
					}
					dlg.AddMessage(pb, parameterMessage);
				}
			}
			dlg.Owner = CLController.Instance.WindowService.ApplicationWindow as Form;
			// The same unchecked cast as elsewhere: the element's Plant must be a CLElementBase.
			CLElementBase plant = (CLElementBase)element.Plant;
			dlg.PlantName = plant.NodeName;
			
			if (showingWarnings) {
				message = CLTextRepository.Instance.GetTextDelegated("Message.ValidationWarning.ProceedAnyHow");
				// DialogButtons are combined as flags, so the Detail button stays next to Yes/No
				// or OK.
				buttons |= DialogButtons.YesNo;
				icon = MessageBoxIcon.Warning;
			} else {
				if (ignorable) {
					message = CLTextRepository.Instance.GetTextDelegated("Message.ValidationError.ProceedAnyHow");
					buttons |= DialogButtons.YesNo;
					icon = MessageBoxIcon.Warning;
				} else {
					message = CLTextRepository.Instance.GetTextDelegated("Message.ValidationError.NoProceed");
					buttons |= DialogButtons.Ok;
					icon = MessageBoxIcon.Hand;
				}
			}
			// No, OK and any other result all return false.
			if (dlg.ShowDialog(caption, message, buttons, icon) == DialogResult.Yes) {
				return true;
			}
			
			return false;
		}

		/// <summary>
		/// Validation with silence on success
		/// </summary>
		/// <param name="element">Element to be validated</param>
		/// <returns>True if no errors were detected</returns>
		public static bool Validate(CLElementBase element)
		{
			return Validate(element, false);
		}
			
		/// <summary>
		/// Returns false whenever the list has any item, even warnings only. Only a clean result
		/// shows the information box and returns true.
		/// </summary>
		public static bool Validate(CLElementBase element, bool onlyOffline)
		{
			ArrayList errorList = GetValdationErrorList(element, onlyOffline);
			if (errorList.Count > 0) {
				ShowValidationResult(((CLElementBase)element.Plant).NodeName, errorList);
				return false;
			}

			string msg = CLTextRepository.Instance.GetTextDelegated("Validation.NoErrors");
			MessageBox.Show(CLController.Instance.WindowService.ApplicationWindow,
				msg,
				CLTextRepository.Instance.GetText("MessageBox.Information.Title"),
				MessageBoxButtons.OK,
				MessageBoxIcon.Information);

 			return true;

		}

		/// <summary>
		/// Shows no dialog, but still performs the OPC reset and the forced update that collection
		/// includes.
		/// </summary>
		public static bool ValidateWithoutMessage(CLElementBase element) {
			ArrayList errorList = GetValdationErrorList(element, false);
			return errorList.Count == 0;
		}

		/// <summary>
		/// Builds the same entries as ValidateSilent but chooses the icon from the error count. For
		/// example, two warnings and one error give the error icon with a count of 3, because the
		/// formatted number is the whole list length.
		/// </summary>
		private static void ShowValidationResult(string plantName, ArrayList errorList)
		{
			CLTextRepository text = CLTextRepository.Instance;
			CLMessageListDialog dlg   = new CLMessageListDialog();
			foreach (object o in errorList) {
				if (o is ValidationErrorEntry) {
					ValidationErrorEntry e = o as ValidationErrorEntry;
					dlg.AddMessage(e.Element, e.Message);
				} else if (o is CLParameterBase) {

					CLParameterBase pb = o as CLParameterBase;
					XLMessage message;
					if(o as CLReferenceParameter != null) {
						if((o as CLReferenceParameter).ReferenceType == EReferenceType.Random) {
							message = new XLMessage(XTMessageType.Warning, text.GetEnumText(pb.ErrorCode));
						} else {
							message = new XLMessage(XTMessageType.Error, text.GetEnumText(pb.ErrorCode));
						}
					} else {
						message = new XLMessage(XTMessageType.Error, text.GetEnumText(pb.ErrorCode));
					}
					dlg.AddMessage(pb, message);
				}
			}
			dlg.Owner = CLController.Instance.WindowService.ApplicationWindow as Form;
			dlg.PlantName = plantName;

			string title = CLTextRepository.Instance.GetTextDelegated("ErrorDialog.Title.Validation");
			if (GetValidationErrorCount(errorList) == 0) {
				string message = string.Format(CLTextRepository.Instance.GetTextDelegated("Validation.Warnings"), errorList.Count);
				dlg.Show(title, message, DialogButtons.Ok |
											 DialogButtons.Detail ,
											 MessageBoxIcon.Warning);
			} else {
				string message = string.Format(CLTextRepository.Instance.GetTextDelegated("Validation.Errors"), errorList.Count);
				dlg.Show(title, message, DialogButtons.Ok |
											 DialogButtons.Detail,
											 MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Every parameter item counts as one error, whatever message type the dialogs build for
		/// it. An entry counts only when its message type is Error.
		/// </summary>
		private static int GetValidationErrorCount(ArrayList errorList)
		{
			int count = 0;
			foreach (object o in errorList) {
				if (o is ValidationErrorEntry) {
					if (((ValidationErrorEntry)o).Message.MessageType == XTMessageType.Error) {
						count ++;
					}
				} else if (o is CLParameterBase) {
					count ++;
				}
			}
			return count;
		}

		/// <summary>
		/// The order matters: errors are reset and OPC values refreshed before the flags are
		/// cleared and parameters are read, so the error codes reflect the current state rather
		/// than a previous run.
		/// </summary>
		private static ArrayList GetValdationErrorList(CLElementBase element, bool onlyOffline)
		{
			ArrayList list = new ArrayList();

			// clear errors
			CLController.Instance.Commander.ExecuteCommand(new CLResetOPCErrorCommand(element));

			// force OPC
			CLController.Instance.ForceUpdate();

			// now everything is quiet, clear validation flags
			ClearValidationFlag(element);

			// now validate
			CollectElementError(element, list, onlyOffline);

			return list;
	
		}

		/// <summary>
		/// Besides the links that the reference helper follows, this also clears the setup of an
		/// SMM with analog outputs, matching the extra branch in CollectElementError.
		/// </summary>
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

			if (element is CLSMM) {
				// not active analog outputs neet to be validated here.
				CLSMM smm = (CLSMM)element;
				if (smm.ModuleFlags(EModuleFlags.HasAanalogOut) == true) {
					ClearValidationFlag(smm.MachineStateSetup);
				}
			}

			// recursion through the element list
			foreach (CLElementBase child in element.ElementList) {
				ClearValidationFlag(child);
			}
		}

		/// <summary>
		/// Skip rules run first. When one applies, the element and its whole subtree are left out;
		/// otherwise the element is checked once and then every link is followed.
		/// </summary>
		private static void CollectElementError(CLElementBase element, ArrayList errorList,
			bool onlyOffline)
		{
			if (element == null) {
				return;
			}

			if (CLController.Instance.VC6000Only) {
				if (element is CLMachine || element is CLMachineGroup) {
					// VC6000 variant, skip MachineGroups and Machines
					return;
				}
			}

			// In the VC6000 variant, CMM elements are skipped too, along with everything below
			// them.
			if (CLController.Instance.VC6000Only) {
				if(element is CLCMM)
				{
					return;
				}
			}

			// In offline-only mode, an active SMM and all its children produce no findings.
			if (onlyOffline == true) {
				// skip online systems
				if (element is CLSMM) {
					if (((CLSMM)element).ActiveState == true) {
						// no validation
						return;
					}
				}
			}

			// CanValidate always returns true, so only the flag decides. Parameter errors,
			// IVerifiable results and rule validations are appended in that order.
			if (CanValidate(element) == true && element.HasValidated == false) {
				int errors = 0;
				errors += AddElementErrors(element, errorList);
				errors += ValidateFix(element, errorList);
				Validate(element, errorList);
				
				element.HasValidated = true;
			}

			if (CLController.Instance.VC6000Only == false) {
				if(element is CLChannel)
				{
					foreach(CLMachineState machineState in ((CLChannel)element).MachineStateList)
					{
						if(machineState != null)
							CollectElementError(machineState, errorList, onlyOffline);
					}
				}
				else if (element is CLMachine) {
					CollectElementError(((CLMachine)element).MachineStateSetup, errorList, onlyOffline);
				}

			}

			// This branch does not depend on VC6000Only, so an SMM with analog outputs always has
			// its setup walked.
			if (element is CLSMM) {
				// not active analog outputs neet to be validated here.
				CLSMM smm = (CLSMM)element;
				if (smm.ModuleFlags(EModuleFlags.HasAanalogOut) == true) {
					CollectElementError(smm.MachineStateSetup, errorList, onlyOffline);
				}
			}

			// blocking threads list
			ArrayList threadlist = new ArrayList();

			// recursion through the element list
			foreach (CLElementBase child in element.ElementList) {
				// Each child of a CLVC6000 gets its own thread. All of them add findings through
				// one synchronized wrapper of the same list, and so does everything in their
				// subtrees.
				if (element is CLVC6000) {
					ThreadWithState tws = new ThreadWithState(child, ArrayList.Synchronized(errorList), onlyOffline);
					System.Threading.Thread t1 = new System.Threading.Thread(new System.Threading.ThreadStart(tws.ThreadProc));
					threadlist.Add(tws);
					t1.Start();
				} else {
					CollectElementError(child, errorList, onlyOffline);
				}
			}

			// wait till threads are finished
			if (element is CLVC6000) {
				// The loop checks the oldest remaining worker every 100 ms and removes it once
				// finished. The calling thread blocks until all workers are done, so the caller
				// always receives the complete list.
				while (threadlist.Count > 0) {
					if ((threadlist[0] as ThreadWithState).IsFinished) {
						threadlist.RemoveAt(0);
					} else {
						System.Threading.Thread.Sleep(100);
					}
				}
			}

		}

		/// <summary>
		/// Always true; it places no limit on validation.
		/// </summary>
		private static bool CanValidate(CLElementBase element)
		{
			return true;
		}

		private static int AddElementErrors(CLElementBase element, ArrayList errorList)
		{
			int errorCount = 0;

			foreach (CLParameterBase cb in element.ParameterList) {
				if (AddParameterError(cb, errorList)) {
					errorCount ++;
				}
			}

			return errorCount;
		}

		/// <summary>
		/// The parameter object itself is added, not a message. Parameters hidden from validation,
		/// or with EverythingFine, OPCUnknown or Undetermined, add nothing; any other code adds the
		/// parameter once.
		/// </summary>
		private static bool AddParameterError(CLParameterBase pb, ArrayList list)
		{
			if (pb.ShowsUpInValidation == false) {
				return false;
			}
			if (pb.ErrorCode == EParameterErrors.EverythingFine) {
				return false;
			}
			if (pb.ErrorCode == EParameterErrors.OPCUnknown) {
				return false;
			}
			if (pb.ErrorCode != EParameterErrors.Undetermined) {
				list.Add(pb);
				return true;
			}
			return false;
		}

		/// <summary>
		/// One CLElementValidator serves all rules of the element. Each rule's entries are
		/// appended, and a null or empty result adds nothing.
		/// </summary>
		private static int Validate(CLElementBase element, ArrayList errorList)
		{
			int errors = 0;

			// get validations for element
			XLValidation[] validationList =
				CLValidationProvider.GetValidationList(element);

			if (validationList != null && validationList.Length > 0) {
				CLElementValidator ev = new CLElementValidator(element);
				foreach (XLValidation validation in validationList) {
					ValidationErrorEntry[] ret = ev.Validate(validation);
					if (ret != null && ret.Length > 0) {
						errorList.AddRange(ret);
						errors += ret.Length;
					}
				}
			}
		
			return errors;
		}

		/// <summary>
		/// Messages from IVerifiable parameters are recorded against the owning element, not the
		/// parameter. A null result is skipped.
		/// </summary>
		private static int ValidateFix(CLElementBase element, ArrayList errorList)
		{
			int errors = 0;

			// check element
			if (element is IVerifiable) {
				XLMessage[] ret = ((IVerifiable)element).Verify();
				if (ret != null) {
					for (int i = 0; i < ret.Length; i ++) {
						errorList.Add(new ValidationErrorEntry(element, ret[i]));
					}
					errors += ret.Length; 
				}
			}

			// look for IVerifiable Parameter
			foreach (CLParameterBase param in element.ParameterList) {
				if (param is IVerifiable) {
					XLMessage[] ret = ((IVerifiable)param).Verify();
					if (ret != null) {
						for (int i = 0; i < ret.Length; i ++) {
							errorList.Add(new ValidationErrorEntry(element, ret[i]));
						}
						errors += ret.Length; 
					}
				}
			}
			return errors;
		}

		/// <summary>
		/// Carries the arguments for one worker thread. The flag is volatile so that the polling
		/// loop in CollectElementError sees the completion set by the worker.
		/// </summary>
		private class ThreadWithState
		{
			private CLElementBase _Element;
			private ArrayList _ErrorList;
			private bool _OnlyOffline;
		
			private volatile bool _IsFinished;

			internal ThreadWithState(CLElementBase element,
				ArrayList errorList,
				bool onlyOffline)
			{
				this._Element = element;
				this._ErrorList = errorList;
				this._OnlyOffline = onlyOffline;
		
				this._IsFinished = false;
			}
		
			internal void ThreadProc()
			{
				CollectElementError(_Element, _ErrorList, _OnlyOffline);
				_IsFinished = true;
			}

			internal bool IsFinished
			{
				get
				{
					return _IsFinished;
				}
			}			
		}

	}
}
