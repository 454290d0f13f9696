namespace NorsaVex.Compass.Setup.Controller
{
	/// <summary>
	/// The user rights of the setup editor. The controller only creates it; it holds no members
	/// because nothing reads any.
	/// </summary>
	public class CLUserAuthorization
	{
	}
}
