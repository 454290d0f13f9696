using System.IO;
using NorsaVex.Compass.Setup.DataModel.Validation;
using Xunit;

// Saving a validation set into a folder that does not exist.
public class ValidationSetSaveTests
{
	[Fact]
	public void SaveIntoMissingFolderReturnsNoPath()
	{
		string name = Path.Combine("NoSuchFolder", "Set");

		Assert.Null(CLValidationProvider.SaveValidationSet(new XLValidationSet(), name));
	}
}
