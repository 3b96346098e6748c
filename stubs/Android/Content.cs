// Stands in for Mono.Android's Android.Content (+ .PM, .Res): contexts, intents with extras, shared
// preferences kept in a folder, content providers, resources looked up by name over the app's Resource.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Util;

namespace Android.Content
{
	public enum FileCreationMode
	{
		Private = 0
	}

	public abstract class Context : Java.Lang.Object
	{
		static Android.Content.Res.Resources resources;

		public virtual Context ApplicationContext { get { return this; } }
		public string PackageName { get { return ActivityThread.PackageName; } }
		public Android.Content.Res.Resources Resources { get { return resources ?? (resources = new Android.Content.Res.Resources()); } }
		public Android.Content.Res.AssetManager Assets { get { return new Android.Content.Res.AssetManager(); } }
		public ContentResolver ContentResolver { get { return new ContentResolver(this); } }

		/// <summary>The app's private files folder.</summary>
		public Java.IO.File FilesDir
		{
			get
			{
				var path = Path.Combine(ActivityThread.DataDir, "files");
				Directory.CreateDirectory(path);
				return new Java.IO.File(path);
			}
		}

		public void StartActivity(Intent intent)
		{
			ActivityThread.StartActivity(intent);
		}

		public void StartActivity(Type type)
		{
			StartActivity(new Intent(this, type));
		}

		/// <summary>
		/// The mode is ignored, and each call gives a new object over shared_prefs/&lt;name&gt;
		/// with one file per key. Android instead keeps one cached instance per name in a single
		/// XML file.
		/// </summary>
		public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode)
		{
			return new SharedPreferences(Path.Combine(ActivityThread.DataDir, "shared_prefs", name));
		}
	}

	public class Intent : Java.Lang.Object
	{
		public Intent()
		{
		}

		public Intent(Context context, Type type)
		{
			Component = type;
		}

		/// <summary>The activity class the intent starts.</summary>
		public Type Component { get; private set; }
		public Bundle Extras { get; private set; }

		public Intent PutExtra(string name, int value)
		{
			(Extras ?? (Extras = new Bundle())).PutInt(name, value);
			return this;
		}

		public Intent PutExtra(string name, string value)
		{
			(Extras ?? (Extras = new Bundle())).PutString(name, value);
			return this;
		}

		public int GetIntExtra(string name, int defaultValue)
		{
			return Extras == null ? defaultValue : Extras.GetInt(name, defaultValue);
		}

		public string GetStringExtra(string name)
		{
			return Extras == null ? null : Extras.GetString(name);
		}
	}

	public interface ISharedPreferences
	{
		ISharedPreferencesEditor Edit();
		ICollection<string> GetStringSet(string key, ICollection<string> defValues);
		string GetString(string key, string defValue);
	}

	public interface ISharedPreferencesEditor
	{
		ISharedPreferencesEditor PutStringSet(string key, ICollection<string> values);
		ISharedPreferencesEditor PutString(string key, string value);
		bool Commit();
	}

	/// <summary>
	/// One folder per preferences file; each key is a file: a string is its text, a string set one line per
	/// member.
	/// </summary>
	class SharedPreferences : ISharedPreferences, ISharedPreferencesEditor
	{
		readonly string folder;
		readonly Dictionary<string, string[]> pending = new Dictionary<string, string[]>();

		public SharedPreferences(string folder)
		{
			this.folder = folder;
		}

		public ISharedPreferencesEditor Edit()
		{
			return this;
		}

		public ICollection<string> GetStringSet(string key, ICollection<string> defValues)
		{
			var file = Path.Combine(folder, key);
			return File.Exists(file) ? File.ReadAllLines(file) : defValues;
		}

		public string GetString(string key, string defValue)
		{
			var file = Path.Combine(folder, key);
			return File.Exists(file) ? File.ReadAllText(file) : defValue;
		}

		public ISharedPreferencesEditor PutStringSet(string key, ICollection<string> values)
		{
			pending[key] = values.Distinct().ToArray();
			return this;
		}

		/// <summary>
		/// A null value is stored as an empty string, so GetString then returns "" and not the
		/// default; on Android, putting null removes the key.
		/// </summary>
		public ISharedPreferencesEditor PutString(string key, string value)
		{
			pending[key] = new[] { value };
			return this;
		}

		public bool Commit()
		{
			Directory.CreateDirectory(folder);
			foreach (var entry in pending)
				File.WriteAllText(Path.Combine(folder, entry.Key), string.Join("\n", entry.Value));
			pending.Clear();
			return true;
		}
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class ContentProviderAttribute : Attribute
	{
		public ContentProviderAttribute(string[] authorities)
		{
			Authorities = authorities;
		}

		public string[] Authorities { get; private set; }
	}

	public abstract class ContentProvider : Java.Lang.Object
	{
		public Context Context { get; internal set; }

		public abstract ParcelFileDescriptor OpenFile(Android.Net.Uri uri, string mode);
	}

	/// <summary>Opens content:// uris through the app's provider registered for the uri's authority.</summary>
	public class ContentResolver : Java.Lang.Object
	{
		readonly Context context;

		public ContentResolver(Context context)
		{
			this.context = context;
		}

		/// <summary>
		/// A new provider is created for each call by scanning the loaded assemblies for the
		/// authority, while Android creates each provider once.
		/// </summary>
		public Stream OpenInputStream(Android.Net.Uri uri)
		{
			if (uri.Scheme == "file")
				return File.OpenRead(uri.Path);
			var type = AppDomain.CurrentDomain.GetAssemblies().SelectMany(LoadableTypes)
				.FirstOrDefault(t => t.GetCustomAttributes<ContentProviderAttribute>().Any(p => p.Authorities.Contains(uri.Authority)));
			if (type == null)
				throw new Java.IO.FileNotFoundException("No content provider: " + uri);
			var provider = (ContentProvider)Activator.CreateInstance(type);
			provider.Context = context;
			var descriptor = provider.OpenFile(uri, "r");
			if (descriptor == null)
				throw new Java.IO.FileNotFoundException(uri.ToString());
			return descriptor.Open();
		}

		/// <summary>An assembly's types, less those whose own references are not to be had.</summary>
		static IEnumerable<Type> LoadableTypes(Assembly assembly)
		{
			try
			{
				return assembly.GetTypes();
			}
			catch (ReflectionTypeLoadException e)
			{
				return e.Types.Where(t => t != null);
			}
		}
	}
}

namespace Android.Content.PM
{
	public enum ScreenOrientation
	{
		Unspecified = -1,
		Landscape = 0,
		Portrait = 1
	}
}

namespace Android.Content.Res
{
	public class Resources : Java.Lang.Object
	{
		public DisplayMetrics DisplayMetrics
		{
			get
			{
				return new DisplayMetrics { WidthPixels = ActivityThread.ScreenWidth, HeightPixels = ActivityThread.ScreenHeight, Density = ActivityThread.Density };
			}
		}

		/// <summary>The app's Resource.&lt;Type&gt; class (e.g. Resource.Drawable) for the package.</summary>
		static Type ResourceClass(string type, string package)
		{
			var name = package + ".Resource+" + char.ToUpperInvariant(type[0]) + type.Substring(1);
			return AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).FirstOrDefault(t => t != null);
		}

		/// <summary>The id of the named resource, or 0 when the app has none by that name.</summary>
		public int GetIdentifier(string name, string defType, string defPackage)
		{
			var type = ResourceClass(defType, defPackage);
			var field = type == null ? null : type.GetField(name, BindingFlags.Public | BindingFlags.Static);
			return field == null ? 0 : (int)field.GetValue(null);
		}

		/// <summary>
		/// Only Resource.Drawable of the package is searched, so ids of other resource types throw
		/// here. The thrown type is a plain Exception, not Resources.NotFoundException as on
		/// Android.
		/// </summary>
		public string GetResourceEntryName(int id)
		{
			var type = ResourceClass("drawable", ActivityThread.PackageName);
			var field = type == null ? null : type.GetFields(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(f => f.FieldType == typeof(int) && (int)f.GetValue(null) == id);
			if (field == null)
				throw new Exception("Resources.NotFoundException: " + id);
			return field.Name;
		}

		/// <summary>
		/// A drawable by id: an animation list where the app carries drawable/&lt;name&gt;.xml holding an
		/// &lt;animation-list&gt;, else a (blank) bitmap drawable.
		/// </summary>
		public Drawable GetDrawable(int id)
		{
			var name = GetResourceEntryName(id);
			var type = ResourceClass("drawable", ActivityThread.PackageName);
			using (var stream = type.Assembly.GetManifestResourceStream("drawable/" + name + ".xml"))
			{
				if (stream != null && new StreamReader(stream).ReadToEnd().Contains("<animation-list"))
					return new AnimationDrawable { Name = name };
			}
			return new BitmapDrawable(Android.Graphics.BitmapFactory.DecodeResource(this, id));
		}
	}

	/// <summary>The app's packaged assets (not present on this stand-in: only their names are kept).</summary>
	public class AssetManager : Java.Lang.Object
	{
		public AssetFileDescriptor OpenFd(string fileName)
		{
			// There is no check that the asset exists, while Android throws when it is missing.
			return new AssetFileDescriptor(new Java.IO.FileDescriptor(fileName));
		}
	}

	public class AssetFileDescriptor : Java.Lang.Object
	{
		public AssetFileDescriptor(Java.IO.FileDescriptor fd)
		{
			FileDescriptor = fd;
		}

		public Java.IO.FileDescriptor FileDescriptor { get; private set; }
		/// <summary>
		/// Fixed values, where Android gives the asset's place inside the package; -1 is its
		/// unknown-length value.
		/// </summary>
		public long StartOffset { get { return 0; } }
		public long Length { get { return -1; } }
	}
}
