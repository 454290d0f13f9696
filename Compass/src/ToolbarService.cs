/*
 * Gives plugins a toolbar service that passes plain toolbar item lists and ApplicationCommand
 * lists on to the application window. The Add and Remove overloads are chosen by argument type: a
 * value typed as List<ApplicationCommand> selects the command overloads, and any other IList
 * selects the item overloads.
 */
namespace NorsaVex.Compass
{
    using System.Collections;
    using System.Collections.Generic;
	using System.ComponentModel;
	using System.Windows.Forms;

    using NorsaVex.Compass.Plugin;

    /// <summary>
    /// Summary description for ToolbarService.
    /// </summary>
    public class ToolbarService : IPluginService, IToolbarService
    {
        ApplicationWindow applicationWindow;
        
        public ToolbarService(ApplicationWindow applicationWindow)
        {
            this.applicationWindow = applicationWindow;
        }

        public string Description
        {
            get { return Name; }            
        }

        public string Name
        {
            // Name, Description and ServiceType all return the full name of IToolbarService.
            get { return typeof(IToolbarService).FullName; }            
        }

        public string ServiceType
        {
            get { return Name; }
        }

        public void Add(IList toolbarItems)
        {
            applicationWindow.AddToolbarItems(toolbarItems);
        }        

        public void Remove(IList toolbarItems)
        {
            applicationWindow.RemoveToolbarItems(toolbarItems);
        }

        public void Add(List<ApplicationCommand> applicationCommands)
        {
            // The commands go to the application window; adding one of a type with no toolbar item
            // raises an error there.
            applicationWindow.AddCommands(applicationCommands);
        }

        public void Remove(List<ApplicationCommand> applicationCommands)
        {
            applicationWindow.RemoveCommands(applicationCommands);
        }
    }
}
