using System;
using System.IO;
using Prinetix.WPF.Framework;
using Xunit;

namespace GelMan.Tests.ViewModels
{
    /// <summary>
    /// Points the program's data folder at a fresh temporary folder for one test. Tests that use
    /// the data folder share one collection so that they do not run at the same time.
    /// </summary>
    public sealed class DataFolder : IDisposable
    {
        public readonly string Root = Path.Combine(Path.GetTempPath(), "gelman-vms-" + Guid.NewGuid().ToString("N"));
        private readonly string _Previous = CommonApplicationData.RootFolder;

        public DataFolder()
        {
            Directory.CreateDirectory(Root);
            CommonApplicationData.RootFolder = Root;
        }

        public void Dispose()
        {
            CommonApplicationData.RootFolder = _Previous;
            try { Directory.Delete(Root, true); } catch (IOException) { }
        }
    }

    [CollectionDefinition("CommonApplicationData", DisableParallelization = true)]
    public class DataFolderCollection
    {
    }
}
