// Stand-in for the Windows registry, built in on a non-Windows build: HKEY_LOCAL_MACHINE in memory, loaded from JSON
// (objects are keys, named by paths such as "SOFTWARE/IXVEVO"), at the start from the file $REGISTRY_STUB_FILE.
using System.Collections.Concurrent;
using System.Text.Json;

namespace Microsoft.Win32;

public static class Registry
{
    public static RegistryKey LocalMachine => RegistryStandIn.LocalMachine;
}

public static class RegistryStandIn
{
    public static RegistryKey LocalMachine { get; private set; } = Load(Environment.GetEnvironmentVariable("REGISTRY_STUB_FILE") is { } path ? File.ReadAllText(path) : "{}");

    public static RegistryKey Load(string json)
    {
        var root = new RegistryKey();
        root.Load(JsonDocument.Parse(json).RootElement);
        return LocalMachine = root;
    }
}

public sealed class RegistryKey : IDisposable
{
    private readonly ConcurrentDictionary<string, RegistryKey> subKeys = new(StringComparer.OrdinalIgnoreCase);
    private readonly ConcurrentDictionary<string, object> values = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// The writable argument is ignored, so any key opened here accepts SetValue, whereas the real
    /// RegistryKey throws UnauthorizedAccessException when a key opened read-only is written.
    /// </summary>
    public RegistryKey? OpenSubKey(string name, bool writable = false) => name.Split('\\').Aggregate((RegistryKey?)this, (key, part) => key?.subKeys.GetValueOrDefault(part));

    public string[] GetSubKeyNames() => subKeys.Keys.ToArray();

    public object? GetValue(string name) => values.GetValueOrDefault(name);

    public void SetValue(string name, object value, RegistryValueKind valueKind) => values[name] = value;

    public void Dispose()
    {
    }

    internal void Load(JsonElement element)
    {
        foreach (var property in element.EnumerateObject())
        {
            if (property.Value.ValueKind == JsonValueKind.Object)
            {
                property.Name.Split('/').Aggregate(this, (key, part) => key.subKeys.GetOrAdd(part, _ => new RegistryKey())).Load(property.Value);
            }
            else
            {
                values[property.Name] = property.Value.ValueKind == JsonValueKind.Number ? property.Value.GetInt32() : property.Value.GetString()!;
            }
        }
    }
}
