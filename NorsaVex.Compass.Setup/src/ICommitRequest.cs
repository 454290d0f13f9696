namespace NorsaVex.Compass.Setup
{
    using System.Collections;
    /// <summary>
    /// A request object that commits setup changes of a plant.
    /// </summary>
    public interface ICommitRequest
    {
        /// <summary>
        /// This method returns the cumulative state of the parameters for a plant.
        /// </summary>
        /// <returns>Returns the state: Unchanged means no change
        /// <ul>
        /// <li> Unchanged </li>
        /// <li> Created </li>
        /// <li> Modified </li>
        /// </ul>
        /// </returns>
        CompassSimulator.SetupStatus GetState();

        /// <summary>
        /// Get a list of a plant's setup changes.
        /// </summary>
        /// <returns>An ArrayList</returns>
        ArrayList GetSetupChangesList();

        /// <summary>
        /// Returns the server result after a POST.
        /// </summary>
        /// <returns>ServerFeedBack</returns>
        CompassSimulator.ServerFeedBack GetResults();
    }
}
