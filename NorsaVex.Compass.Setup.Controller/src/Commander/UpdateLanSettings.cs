using NorsaVex.Compass.Setup.DataModel.Validation;

namespace NorsaVex.Compass.Setup.Controller.Commander
{
	/// <summary>
	/// Initiates an update of the LAN settings on the server.
	/// </summary>
	/// <remarks>
	/// Updated 17 December 2004
	/// </remarks>
	public class UpdateLanSettings : CLCommandAction
	{
		/// <summary>
		/// Writes the LAN settings to the device.
		/// </summary>
		/// <param name="param">Owner must be the VC6000 or the VIM device</param>
		/// <returns></returns>
		public override int Execute( DataModel.CLParameterBase param )
		{	
			// param must not be null; an owner of any type other than these two gets -1.
			if( param.Owner is DataModel.CLVC6000 )
			{
				CLController.Instance.OPCConnector.WriteLANSettings( param.Owner as DataModel.CLVC6000 );
				return 0;
			}

			if( param.Owner is DataModel.CLVim )
			{
				DataModel.CLVim vim = ( param.Owner as DataModel.CLVim );
				// verify our current settings
				XLMessage[] messages = vim.Verify();
				if (messages != null && messages.Length > 0)
				{
					// display message box
					CLMessageListDialog dialog = new CLMessageListDialog();
					for ( int i = 0; i < messages.Length; ++i )
					{
						dialog.AddMessage( vim, messages[ i ] );
					}
					dialog.Owner = CLController.Instance.WindowService.ApplicationWindow as System.Windows.Forms.Form;
					dialog.PlantName = vim.Plant.NodeName;
                    string caption = CLTextRepository.Instance.GetText("Message.Validation.Caption.UpdateToDevice");                    
					string message = string.Format( CLTextRepository.Instance.GetTextDelegated("Validation.Errors"), messages.Length );
					dialog.ShowDialog( caption, message, DialogButtons.Ok, System.Windows.Forms.MessageBoxIcon.Stop );
					// -1 tells the caller that nothing was written after the dialog was closed.
					return -1;
				}
				VimConnection.CLVimConnector connector = new NorsaVex.Compass.Setup.Controller.VimConnection.CLVimConnector( vim );

				connector.WriteLANSettings();
				return 0;
			}
			return -1;
		}

		public override string ToString()
		{
			return "Update LAN Settings";
		}
				
	}
}
