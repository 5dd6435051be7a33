using Xunit;

namespace SELROTEC.ACSystem.Fxn.Util.Tests
{
    public class CommonProtectedConfigSectionManagerTests
    {
        [Fact]
        public void GetProtectedConfigValue_ReadsTheCallersProtectedSettings()
        {
            Assert.Equal("TestValue", CommonProtectedConfigSectionManager.GetProtectedConfigValue("TestKey"));
            Assert.Null(CommonProtectedConfigSectionManager.GetProtectedConfigValue("MissingKey"));
        }
    }
}
