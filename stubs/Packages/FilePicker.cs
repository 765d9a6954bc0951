// Stand-in for Plugin.FilePicker: the phone's file chooser. The platform (the phone stand-in)
// sets ChoosePath, which asks the person for a path; empty means cancelled.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.FilePicker.Abstractions;

namespace Plugin.FilePicker.Abstractions
{
    public class FileData
    {
        public FileData(string filePath)
        {
            FilePath = filePath;
            FileName = Path.GetFileName(filePath);
            DataArray = File.ReadAllBytes(filePath);
        }

        public string FileName { get; }
        public string FilePath { get; }
        public byte[] DataArray { get; }
    }

    public interface IFilePicker
    {
        Task<FileData> PickFile();
    }
}

namespace Plugin.FilePicker
{
    public class CrossFilePicker : IFilePicker
    {
        public static IFilePicker Current { get; } = new CrossFilePicker();

        public static Func<Task<string>> ChoosePath { get; set; } = () => Task.FromResult<string>(null);

        public async Task<FileData> PickFile()
        {
            var path = await ChoosePath();
            return string.IsNullOrEmpty(path) ? null : new FileData(path);
        }
    }
}
