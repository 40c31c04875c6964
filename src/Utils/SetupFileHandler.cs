using System.Text.Json;
using Microsoft.AspNetCore.Hosting;

namespace Bridatec.Utils;

/// <summary>
/// Reads the JSON seed and sample files shipped in the SetupFiles folder of the content root.
/// </summary>
public class SetupFileHandler
{
    public const string FolderName = "SetupFiles";

    private readonly IWebHostEnvironment _environment;

    public SetupFileHandler(IWebHostEnvironment environment)
    {
        _environment = environment;
    }

    public T GetFileContent<T>(string fileName)
    {
        var json = File.ReadAllText(Path.Combine(_environment.ContentRootPath, FolderName, fileName));
        return JsonSerializer.Deserialize<T>(json, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
    }
}
