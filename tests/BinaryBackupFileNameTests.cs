using Xunit;

namespace SELROTEC.ACSystem.Fxn.Util.Tests
{
    public class BinaryBackupFileNameTests
    {
        [Fact]
        public void ZipAndXmlNames_ForAClientCode()
        {
            Assert.Equal("Fxn_C001xbinary.zip", BinaryBackupRestoreControl.GetFxBinaryZipFileName("C001"));
            Assert.Equal("FxnKz_C001xbinary.zip", BinaryBackupRestoreControl.GetFxKzBinaryZipFileName("C001"));
            Assert.Equal("eMisFxn_C001xbinary.zip", BinaryBackupRestoreControl.GetMeisterBinaryZipFileName("C001"));
            Assert.Equal("eMKzFxn_C001xbinary.zip", BinaryBackupRestoreControl.GetMeisterKzBinaryZipFileName("C001"));
            Assert.Equal("Fxn_C001xbinary.xml", BinaryBackupRestoreControl.GetFxBinaryXmlFileName("C001"));
            Assert.Equal("FxnKz_C001xbinary.xml", BinaryBackupRestoreControl.GetFxKzBinaryXmlFileName("C001"));
            Assert.Equal("eMisFxn_C001xbinary.xml", BinaryBackupRestoreControl.GetMeisterBinaryXmlFileName("C001"));
            Assert.Equal("eMkzFxn_C001xbinary.xml", BinaryBackupRestoreControl.GetMeisterKzBinaryXmlFileName("C001"));
        }
    }
}
