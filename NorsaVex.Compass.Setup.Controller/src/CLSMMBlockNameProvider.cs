namespace NorsaVex.Compass.Setup.Controller
{
	/// <summary>
	/// Names of the SMM blocks for the editor. The controller only creates it; it holds no members
	/// because nothing reads any.
	/// </summary>
	public class CLSMMBlockNameProvider
	{
	}
}
