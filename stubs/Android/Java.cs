// Stands in for the Java.Lang / Java.IO bindings of Mono.Android, as far as the app calls them.
using System;
using System.Reflection;

namespace Java.Lang
{
	/// <summary>The root of every Java-side object; an int converts to a boxed Integer (view tags).</summary>
	public class Object : IDisposable
	{
		public static implicit operator Object(int value)
		{
			return new Integer(value);
		}

		public virtual void Dispose()
		{
		}
	}

	public class Integer : Object
	{
		readonly int value;

		public Integer(int value)
		{
			this.value = value;
		}

		public int IntValue()
		{
			return value;
		}

		public override bool Equals(object obj)
		{
			return obj is Integer i && i.value == value;
		}

		public override int GetHashCode()
		{
			return value;
		}

		public override string ToString()
		{
			return value.ToString();
		}
	}

	public class Exception : System.Exception
	{
		public Exception(string message) : base(message)
		{
		}

		public void PrintStackTrace()
		{
			Console.Error.WriteLine(ToString());
		}
	}

	/// <summary>A class object over a .NET type.</summary>
	public class Class : Object
	{
		readonly Type type;

		public Class(Type type)
		{
			this.type = type;
		}

		public Reflect.Field GetDeclaredField(string name)
		{
			var field = type.GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance | BindingFlags.DeclaredOnly);
			if (field == null)
				throw new Exception("NoSuchFieldException: " + name);
			return new Reflect.Field(field);
		}
	}
}

namespace Java.Lang.Reflect
{
	public class Field : Java.Lang.Object
	{
		readonly FieldInfo field;

		public Field(FieldInfo field)
		{
			this.field = field;
		}

		/// <summary>Reads the field as an int; the object is ignored for static fields.</summary>
		public int GetInt(object obj)
		{
			return Convert.ToInt32(field.GetValue(field.IsStatic ? null : obj));
		}
	}
}

namespace Java.IO
{
	/// <summary>What the platform throws for a file or content address it cannot open.</summary>
	public class FileNotFoundException : Java.Lang.Exception
	{
		public FileNotFoundException(string message) : base(message)
		{
		}
	}

	public class File : Java.Lang.Object
	{
		public File(string path)
		{
			AbsolutePath = System.IO.Path.GetFullPath(path);
		}

		public string AbsolutePath { get; private set; }
	}

	/// <summary>A descriptor naming the file (or packaged asset) it was opened on.</summary>
	public class FileDescriptor : Java.Lang.Object
	{
		public FileDescriptor(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }
	}
}
