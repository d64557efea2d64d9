using System;
using System.IO;
using ServidorAccesoMelnonex;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AccesoMelnonex.Tests
{
    /// <summary>Db.StringConnection over the AccesoDH.ini beside the tests; each test puts the ini back.</summary>
    public class DbTests : IDisposable
    {
        readonly string ini = AppContext.BaseDirectory + "AccesoDH.ini";
        readonly string saved;

        public DbTests()
        {
            saved = File.ReadAllText(ini);
        }

        public void Dispose()
        {
            File.WriteAllText(ini, saved);
        }

        [Fact]
        public void MissingIniGivesEmptyAndIsCreatedEmpty()
        {
            File.Delete(ini);
            Assert.Equal("", Db.StringConnection());
            Assert.True(File.Exists(ini));
            Assert.Equal(0, new FileInfo(ini).Length);
        }

        [Fact]
        public void BlankKeyGivesEmpty()
        {
            File.WriteAllText(ini, saved.Replace("Port=3050", "Port=  "));
            Assert.Equal("", Db.StringConnection());
        }

        [Fact]
        public void AllKeysGiveTheConnectionString()
        {
            File.WriteAllText(ini, "[FirebirdMelnonex]\nServer=db1\nPort=3051\nUserName=u\nPassword=p\nDataBase=/d/a.fdb\n");
            Assert.Equal("DataSource=db1;Port=3051;User=u;Password=p;Database=/d/a.fdb", Db.StringConnection());
        }
    }
}
