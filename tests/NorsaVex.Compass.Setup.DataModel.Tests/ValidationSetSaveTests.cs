/*
 * Each test gives a save method a relative path inside a folder that does not exist, and expects
 * null instead of a saved path.
 */
using System.IO;
using NorsaVex.Compass.Setup.DataModel.LookupLists;
using NorsaVex.Compass.Setup.DataModel.SetupRules;
using NorsaVex.Compass.Setup.DataModel.Validation;
using Xunit;

// Saving a validation, rule or lookup set into a folder that does not exist.
public class ValidationSetSaveTests
{
	[Fact]
	public void SaveIntoMissingFolderReturnsNoPath()
	{
		// Relative to the working directory, so the tests assume no folder with this name exists
		// there.
		string name = Path.Combine("NoSuchFolder", "Set");

		Assert.Null(CLValidationProvider.SaveValidationSet(new XLValidationSet(), name));
	}

	[Fact]
	public void RuleAndLookupSetsSavedIntoMissingFolderReturnNoPath()
	{
		string name = Path.Combine("NoSuchFolder", "Set");

		Assert.Null(CLSetupRuleProvider.SaveSetupRuleSet(new XLSetupRuleSet(), name));
		Assert.Null(CLLookupListProvider.SaveLookupSet(name));
	}
}
