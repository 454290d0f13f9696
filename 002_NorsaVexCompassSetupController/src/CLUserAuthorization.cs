namespace NorsaVex.Compass.Setup.Controller
{
	/// <summary>
	/// The user rights of the setup editor. The controller only creates it; it was missing from the tree and
	/// holds no members because nothing reads any.
	/// </summary>
	public class CLUserAuthorization
	{
	}
}
