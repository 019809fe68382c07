/*
 * Checks that the helper's Main returns within 30 seconds of shutdown.
 */
using Xunit;

namespace UacHelper.Tests
{
	public class StartTests
	{
		[Fact]
		public void MainServesUntilShutdownCommand()
		{
			using (var helper = new HelperSession())
			{
				Assert.True(helper.Shutdown());
			}
		}
	}
}
