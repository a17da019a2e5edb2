using Xunit;
namespace Alralor.Synchronisation.Client.Tests
{
    public class SmokeTests
    {
        [Fact]
        public void Syncs()
        {
            Sync.ResetServer();
            string db = Sync.NewDatabase();
            var m = Sync.NewManager(db);
            System.Exception err = null;
            m.SyncException += (s, e) => err = e.Exception;
            var c = Sync.Run(m);
            Assert.Null(err);
            Assert.NotNull(c);
            var ds = Sync.Load(db);
            Assert.Equal(17, ds.Tables.Count);
            Assert.Single(ds.Tables["Image"].Rows);
        }
    }
}
