/*
 * Copying a default CLRackbench over one holding "3.12" clears its value and leaves it invalid.
 */
using NorsaVex.Compass.Setup.DataModel;
using Xunit;

public class CLRackbenchTests
{
	[Fact]
	public void CopyFromDefaultVersionClearsTheValue()
	{
		CLRackbench version = new CLRackbench("3.12");
		version.CopyFrom(new CLRackbench());

		Assert.Null(version.Value);
		Assert.False(version.IsValid);
	}
}
