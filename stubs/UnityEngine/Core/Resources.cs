// Stand-in for the engine's Resources and TextAsset: text files from <output>/Resources, other assets registered by the host.
using System;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		[SerializeField] string m_Text = "";
		public TextAsset() { }
		public TextAsset(string text) { m_Text = text ?? ""; }
		public string text => m_Text;
		public override string ToString() => m_Text;
	}

	public static class Resources
	{
		static Object Convert(Object o, Type type)
		{
			if (o == null) return null;
			if (type.IsInstanceOfType(o)) return o;
			if (typeof(Component).IsAssignableFrom(type) || type.IsInterface)
				return (o as GameObject ?? (o as Component)?.gameObject)?.GetComponent(type);
			return null;
		}
		public static Object Load(string path) => Load(path, typeof(Object));
		public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
		public static Object Load(string path, Type systemTypeInstance)
		{
			if (EngineHost.s_Resources.TryGetValue(path, out var o)) return Convert(o, systemTypeInstance);
			if (!systemTypeInstance.IsAssignableFrom(typeof(TextAsset))) return null;
			var full = Path.Combine(AppContext.BaseDirectory, "Resources", path);
			var dir = Path.GetDirectoryName(full);
			if (!Directory.Exists(dir)) return null;
			// Unlike Unity, which needs the extension left off, a path that names the file with
			// its extension also loads here.
			var file = File.Exists(full) ? full : Directory.GetFiles(dir, Path.GetFileName(full) + ".*").OrderBy(f => f, StringComparer.Ordinal).FirstOrDefault();
			if (file == null) return null;
			var asset = new TextAsset(File.ReadAllText(file)) { name = Path.GetFileNameWithoutExtension(file) };
			EngineHost.s_Resources[path] = asset;
			return asset;
		}
		public static T[] LoadAll<T>(string path) where T : Object
		{
			var prefix = path.TrimEnd('/') + "/";
			// Text files on disk that Load has not yet read are not listed, unlike Unity.
			return EngineHost.s_Resources.Where(kv => path == "" || kv.Key == path || kv.Key.StartsWith(prefix, StringComparison.Ordinal))
				.OrderBy(kv => kv.Key, StringComparer.Ordinal).Select(kv => Convert(kv.Value, typeof(T))).OfType<T>().ToArray();
		}
	}
}
