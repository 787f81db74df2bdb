/*
 * Builds an in-memory index of the .tif files at the top level of one folder. Every file goes into
 * AllMasterFiles, and flat-field files are also listed by key. LoadLibraryInfo must run before
 * either collection holds anything.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;

namespace Prinetix.ImagingSystem
{
    public class MasterFileViewModel
    {
        public MasterFileViewModel(FileInfo fileInfo)
        {
            FileInfo = fileInfo;
        }

        public FileInfo FileInfo { get; private set; }
    }

    /// <summary>
    /// Index of the master correction files in the Masters folder: flat fields are
    /// Flat_{filterPosition}x{lightPosition}.tif, keyed "{filterPosition}x{lightPosition}".
    /// </summary>
    public class MasterLibrary
    {
        private readonly string _Folder;

        public MasterLibrary(string mastersFolder)
        {
            _Folder = mastersFolder;
            AllMasterFiles = new ObservableCollection<MasterFileViewModel>();
            FlatDictionary = new Dictionary<string, MasterFileViewModel>();
        }

        public ObservableCollection<MasterFileViewModel> AllMasterFiles { get; private set; }
        public Dictionary<string, MasterFileViewModel> FlatDictionary { get; private set; }

        public static string FlatKey(int filterPosition, int lightPosition)
        {
            return string.Format("{0}x{1}", filterPosition, lightPosition);
        }

        /// <summary>
        /// Rescans the folder.
        /// </summary>
        public void LoadLibraryInfo()
        {
            AllMasterFiles.Clear();
            FlatDictionary.Clear();
            // Creates the folder when it is missing, so the scan below finds an empty folder
            // instead of throwing.
            Directory.CreateDirectory(_Folder);
            foreach (FileInfo file in new DirectoryInfo(_Folder).GetFiles("*.tif"))
            {
                var master = new MasterFileViewModel(file);
                AllMasterFiles.Add(master);
                string name = Path.GetFileNameWithoutExtension(file.Name);
                // Files without the Flat_ prefix appear only in AllMasterFiles.
                if (name.StartsWith("Flat_"))
                    FlatDictionary[name.Substring(5)] = master;
            }
        }
    }
}
