using System.IO;
using Quavelix.Data;
using Quavelix.Domain.Configuration;
using Xunit;

namespace Quavelix.Tests
{
    // ConfigurationManager, DataFileManager and LicenceManager are singletons: their tests run one at a time.
    [CollectionDefinition("Quavelix", DisableParallelization = true)]
    public class QuavelixCollection
    {
    }

    internal static class TestData
    {
        /// <summary>Empties the data folder, then runs the application's start-up.</summary>
        public static void FreshStart()
        {
            DataFileManager.Instance.Initialize(false);
            Directory.Delete(DataFileManager.Instance.DataFolderFullName, true);
            ConfigurationManager.Instance.Initialize();
        }
    }
}
