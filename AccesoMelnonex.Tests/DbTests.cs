/*
 * Checks how Db.StringConnection reads its ini: a missing file or a blank key gives an empty
 * string, and a full section gives a Firebird connection string. Parallel tests are off for the
 * whole assembly because the test classes share the ini path, the database and the working
 * directory.
 */
using System;
using System.IO;
using ServidorAccesoMelnonex;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AccesoMelnonex.Tests
{
    /// <summary>Db.StringConnection over the ini that Db reads; each test puts the shipped ini back.</summary>
    public class DbTests : IDisposable
    {
        public DbTests()
        {
            Ini.PutBack();
        }

        public void Dispose()
        {
            Ini.PutBack();
        }

        [Fact]
        public void MissingIniGivesEmptyAndIsCreatedEmpty()
        {
            File.Delete(Ini.Path);
            Assert.Equal("", Db.StringConnection());
            Assert.True(File.Exists(Ini.Path));
            Assert.Equal(0, new FileInfo(Ini.Path).Length);
        }

        [Fact]
        public void BlankKeyGivesEmpty()
        {
            File.WriteAllText(Ini.Path, Ini.Shipped.Replace("Port=3050", "Port=  "));
            Assert.Equal("", Db.StringConnection());
        }

        [Fact]
        public void AllKeysGiveTheConnectionString()
        {
            File.WriteAllText(Ini.Path, "[FirebirdMelnonex]\nServer=db1\nPort=3051\nUserName=u\nPassword=p\nDataBase=/d/a.fdb\n");
            // Server becomes DataSource and UserName becomes User, while the values pass through
            // unchanged.
            Assert.Equal("DataSource=db1;Port=3051;User=u;Password=p;Database=/d/a.fdb", Db.StringConnection());
        }
    }
}
