// Stand-in for Mono.Android's Android.Content.Res namespace: Resources answers from the app's
// Resources/values (found through the app's Resource class); drawables, themes and styled attributes
// are plain.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;

namespace Android.Content.Res
{
    /// <summary>
    /// The app's values, from its Resources/values/*.xml: strings (with Java's format arguments applied),
    /// string arrays, integers, booleans, colours and dimensions (dp and sp at the display's density).
    /// </summary>
    public class Resources : Java.Lang.Object
    {
        private static readonly object gate = new object();
        private static Dictionary<(string Kind, string Name), XElement> values;

        public virtual DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics();
        public virtual Configuration Configuration { get; } = new Configuration();

        public virtual string GetString(int id) => Text(id);
        /// <summary>
        /// Only %s, %d, %f, %n and %% get their Java meaning in this stub. A missing argument
        /// prints "null" and a mismatched one prints its ToString, where Java's String.format
        /// throws.
        /// </summary>
        public virtual string GetString(int id, params Java.Lang.Object[] formatArgs) => JavaFormat(Text(id), formatArgs);
        public virtual string GetText(int id) => Text(id);
        public virtual string[] GetStringArray(int id) => Value(id).Elements("item").Select(item => Resolve(item.Value, "String")).ToArray();
        /// <summary>
        /// A negative dimension comes out as at least 1 in this stub, unlike Android, which keeps
        /// the sign.
        /// </summary>
        public virtual int GetDimensionPixelSize(int id) { var size = GetDimension(id); return size == 0 ? 0 : Math.Max(1, (int)Math.Round(size)); }
        public virtual int GetDimensionPixelOffset(int id) => (int)GetDimension(id);
        public virtual float GetDimension(int id) => Dimension(Resolve(Value(id).Value, "Dimension"));
        public virtual int GetInteger(int id) => int.Parse(Resolve(Value(id).Value, "Integer"), CultureInfo.InvariantCulture);
        public virtual bool GetBoolean(int id) => bool.Parse(Resolve(Value(id).Value, "Boolean"));
        public virtual Android.Graphics.Color GetColor(int id) => ParseColor(Resolve(Value(id).Value, "Color"));
        /// <summary>
        /// The theme is ignored in this stub, unlike Android, which resolves theme attributes in
        /// colour resources.
        /// </summary>
        public virtual Android.Graphics.Color GetColor(int id, Theme theme) => GetColor(id);
        /// <summary>
        /// Always null in this stub, unlike Android, which loads the drawable or throws
        /// Resources.NotFoundException.
        /// </summary>
        public virtual Drawable GetDrawable(int id) => null;
        public virtual Drawable GetDrawable(int id, Theme theme) => null;
        public virtual int GetIdentifier(string name, string defType, string defPackage)
        {
            var match = Regex.Match(name, @"^(?:([\w.]+):)?(?:(\w+)/)?(\w+)$");
            var package = match.Groups[1].Success ? match.Groups[1].Value : defPackage;
            var type = match.Groups[2].Success ? match.Groups[2].Value : defType;
            return package == "android"
                ? ResourceTable.Framework(type, match.Groups[3].Value)
                : ResourceTable.Reference("@" + type + "/" + match.Groups[3].Value);
        }
        public virtual string GetResourceEntryName(int resid) => ResourceTable.Find(resid).Name ?? throw new NotFoundException();
        public virtual string GetResourcePackageName(int resid) => ResourceTable.Find(resid).Name != null ? "com.ixsazo.cr" : throw new NotFoundException();
        public virtual string GetResourceTypeName(int resid) => ResourceTable.Find(resid).Kind?.ToLowerInvariant() ?? throw new NotFoundException();

        /// <summary>
        /// Only Float is filled, and resolveRefs is ignored in this stub. Android also sets the
        /// value's type, data and string.
        /// </summary>
        public virtual void GetValue(int id, TypedValue outValue, bool resolveRefs)
        {
            var text = Resolve(Value(id).Value, ResourceTable.Find(id).Kind);
            if (float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var number)) outValue.Float = number;
        }

        private string Text(int id) => Resolve(Value(id).Value, "String");

        private XElement Value(int id)
        {
            var (kind, name) = ResourceTable.Find(id);
            lock (gate)
            {
                if (values == null)
                {
                    values = new Dictionary<(string, string), XElement>();
                    foreach (var file in System.IO.Directory.GetFiles(Path.Combine(ResourceTable.Directory, "values"), "*.xml"))
                    {
                        foreach (var element in XDocument.Load(file).Root.Elements())
                        {
                            var type = element.Name.LocalName == "item" ? (string)element.Attribute("type") : element.Name.LocalName;
                            var entryKind = ResourceTable.KindOf(type);
                            if (entryKind != null && element.Attribute("name") != null) values[(entryKind, (string)element.Attribute("name"))] = element;
                        }
                    }
                }
                return kind != null && values.TryGetValue((kind, name), out var value)
                    ? value
                    : throw new NotFoundException("Resource ID #0x" + id.ToString("x"));
            }
        }

        /// <summary>
        /// A value that refers to another resource ("@string/title") is that resource's value.
        /// </summary>
        private string Resolve(string text, string kind)
        {
            text = text.Trim();
            var id = ResourceTable.Reference(text);
            return id != 0 ? Resolve(Value(id).Value, kind) : text.Replace("\\'", "'").Replace("\\\"", "\"").Replace("\\n", "\n");
        }

        private float Dimension(string text)
        {
            var match = Regex.Match(text, @"^(-?[\d.]+)\s*(dp|dip|sp|px|pt|in|mm)?$");
            var number = float.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture);
            return match.Groups[2].Value switch
            {
                "dp" or "dip" or "sp" => number * DisplayMetrics.Density,
                "pt" => number * DisplayMetrics.DensityDpi / 72f,
                "in" => number * DisplayMetrics.DensityDpi,
                "mm" => number * DisplayMetrics.DensityDpi / 25.4f,
                _ => number
            };
        }

        private static Android.Graphics.Color ParseColor(string text)
        {
            var hex = text.TrimStart('#');
            if (hex.Length <= 4) hex = string.Concat(hex.Select(digit => new string(digit, 2)));
            var argb = Convert.ToUInt32(hex, 16);
            return new Android.Graphics.Color((int)(hex.Length == 6 ? argb | 0xff000000 : argb));
        }

        /// <summary>
        /// Java's String.format: %s, %d and %f, with an argument index (%1$s) or in turn.
        /// </summary>
        internal static string JavaFormat(string format, object[] args)
        {
            var next = 0;
            return Regex.Replace(format, @"%(?:(\d+)\$)?[-#+ 0,(]*\d*(?:\.(\d+))?([a-zA-Z%])", match =>
            {
                var conversion = match.Groups[3].Value;
                if (conversion == "%") return "%";
                if (conversion == "n") return "\n";
                var index = match.Groups[1].Success ? int.Parse(match.Groups[1].Value) - 1 : next++;
                var argument = index < args.Length ? args[index]?.ToString() : null;
                if (conversion == "f" && double.TryParse(argument, NumberStyles.Float, CultureInfo.InvariantCulture, out var number))
                    return number.ToString("F" + (match.Groups[2].Success ? match.Groups[2].Value : "6"), CultureInfo.InvariantCulture);
                return argument ?? "null";
            });
        }

        public sealed class Theme : Java.Lang.Object
        {
            /// <summary>
            /// Always false in this stub, unlike Android, which resolves the attribute against the
            /// theme.
            /// </summary>
            public bool ResolveAttribute(int resid, TypedValue outValue, bool resolveRefs) => false;
            /// <summary>
            /// The set, attrs and style arguments are ignored in this stub, so every lookup on the
            /// result gives its default.
            /// </summary>
            public TypedArray ObtainStyledAttributes(IAttributeSet set, int[] attrs, int defStyleAttr, int defStyleRes) => new TypedArray();
        }

        public class NotFoundException : Java.Lang.RuntimeException
        {
            public NotFoundException() { }
            public NotFoundException(string name) : base(name) { }
        }
    }

    public class ColorStateList : Java.Lang.Object
    {
    }

    public enum Orientation
    {
        Undefined = 0,
        Portrait = 1,
        Landscape = 2
    }

    public sealed class Configuration : Java.Lang.Object
    {
        public Orientation Orientation { get; set; } = Orientation.Portrait;
    }

    public class TypedArray : Java.Lang.Object
    {
        /// <summary>
        /// Every getter returns its default, HasValue is false and Recycle does nothing in this
        /// stub. An Android TypedArray holds the values it was obtained with.
        /// </summary>
        public virtual bool GetBoolean(int index, bool defValue) => defValue;
        public virtual Android.Graphics.Color GetColor(int index, int defValue) => new Android.Graphics.Color(defValue);
        public virtual int GetDimensionPixelSize(int index, int defValue) => defValue;
        public virtual Drawable GetDrawable(int index) => null;
        public virtual int GetResourceId(int index, int defValue) => defValue;
        public virtual int GetInt(int index, int defValue) => defValue;
        public virtual string GetString(int index) => null;
        public virtual bool HasValue(int index) => false;
        public virtual void Recycle() { }
    }

    public sealed class AssetManager : Java.Lang.Object
    {
        /// <summary>
        /// Always empty in this stub, and Open always throws, unlike Android, which reads the APK's
        /// assets.
        /// </summary>
        public string[] List(string path) => new string[0];
        public System.IO.Stream Open(string fileName) => throw new Java.IO.IOException(fileName);
    }
}

namespace Android.Content.Res
{
    /// <summary>
    /// The app's resources as its APK carries them: the ids of the app's Resource class (the one that
    /// the app assembly's ResourceDesignerAttribute names), by kind and name, and the resource files
    /// under Resources/ beside the app's assembly.
    /// </summary>
    internal static class ResourceTable
    {
        private static readonly object gate = new object();
        private static readonly Dictionary<string, string> folders = new Dictionary<string, string>
        {
            ["Animation"] = "anim", ["Drawable"] = "drawable", ["Font"] = "font", ["Layout"] = "layout",
            ["Menu"] = "menu", ["Mipmap"] = "mipmap", ["Xml"] = "xml"
        };
        private static Dictionary<int, (string Kind, string Name)> byId;
        private static Dictionary<(string Kind, string Name), int> byName;

        public static string Directory { get; private set; }

        /// <summary>
        /// The framework's ids that the stand-in's own views carry (a search view's parts).
        /// </summary>
        public const int SearchMagIcon = 0x010201f0, SearchPlate = 0x010201f1;

        /// <summary>
        /// A framework resource's id by type and name: Android.Resource's, or one the stand-in's views carry.
        /// </summary>
        public static int Framework(string type, string name)
        {
            if (type == "id" && name == "search_mag_icon") return SearchMagIcon;
            if (type == "id" && name == "search_plate") return SearchPlate;
            var kind = typeof(Android.Resource).GetNestedType(KindOf(type) ?? "");
            var field = kind?.GetFields().FirstOrDefault(f => string.Equals(f.Name.Replace("_", ""), name.Replace("_", ""), StringComparison.OrdinalIgnoreCase));
            return field == null ? 0 : (int)field.GetRawConstantValue();
        }

        public static (string Kind, string Name) Find(int id)
        {
            Load();
            return byId.TryGetValue(id, out var entry) ? entry : (null, null);
        }

        /// <summary>
        /// The id of a resource by kind and name ("Id", "search"); 0 if there is none.
        /// </summary>
        public static int Id(string kind, string name)
        {
            Load();
            return byName.TryGetValue((kind, name), out var id) ? id : 0;
        }

        /// <summary>
        /// The file of a file resource (a layout, a menu ...), or null.
        /// </summary>
        public static string File(int id)
        {
            var (kind, name) = Find(id);
            if (kind == null || !folders.TryGetValue(kind, out var folder)) return null;
            var path = Path.Combine(Directory, folder, name + ".xml");
            return System.IO.File.Exists(path) ? path : null;
        }

        private static void Load()
        {
            lock (gate)
            {
                if (Directory != null) return;
                var ids = new Dictionary<int, (string, string)>();
                var names = new Dictionary<(string, string), int>();
                foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    var designer = assembly.GetCustomAttributes(typeof(ResourceDesignerAttribute), false).Cast<ResourceDesignerAttribute>().FirstOrDefault(a => a.IsApplication);
                    if (designer == null) continue;
                    foreach (var kind in assembly.GetType(designer.FullName).GetNestedTypes().Where(kind => kind.Name != "Styleable"))
                    {
                        foreach (var field in kind.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.IsLiteral && f.FieldType == typeof(int)))
                        {
                            var id = (int)field.GetRawConstantValue();
                            ids.TryAdd(id, (kind.Name, field.Name));
                            names.TryAdd((kind.Name, field.Name), id);
                        }
                    }
                    byId = ids;
                    byName = names;
                    Directory = Path.Combine(Path.GetDirectoryName(assembly.Location), "Resources");
                    return;
                }
                byId = ids;
                byName = names;
            }
        }

        /// <summary>
        /// The id that a resource reference in a file names ("@+id/search", "@string/title"), or 0.
        /// </summary>
        public static int Reference(string reference)
        {
            if (reference == null || !reference.StartsWith("@")) return 0;
            var parts = reference.TrimStart('@', '+').Split('/');
            return parts.Length == 2 && KindOf(parts[0]) is string kind ? Id(kind, parts[1]) : 0;
        }

        /// <summary>
        /// The Resource class's kind of a resource type ("dimen" is Dimension); null for none.
        /// </summary>
        public static string KindOf(string type) => type switch
        {
            null or "" or "declare-styleable" or "public" or "eat-comment" => null,
            "anim" => "Animation", "attr" => "Attribute", "bool" => "Boolean", "dimen" => "Dimension",
            "string-array" => "Array", "integer-array" => "Array",
            _ => char.ToUpperInvariant(type[0]) + type.Substring(1)
        };
    }

    /// <summary>
    /// The managed type of a Java class name, as Xamarin maps it: the type registered under that
    /// name, else the name's packages in Pascal case (android.view is Android.Views).
    /// </summary>
    internal static class JavaTypes
    {
        private static readonly Dictionary<string, Type> found = new Dictionary<string, Type>();

        public static Type Find(string javaName)
        {
            lock (found)
            {
                if (found.TryGetValue(javaName, out var type)) return type;
                var registered = javaName.Replace('.', '/');
                var parts = javaName.Split('.');
                var managed = string.Join(".", parts.Take(parts.Length - 1).Select(part => char.ToUpperInvariant(part[0]) + part.Substring(1)))
                    .Replace("Android.View", "Android.Views") + "." + parts[parts.Length - 1];
                foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    foreach (var candidate in Types(assembly))
                    {
                        var register = (RegisterAttribute)Attribute.GetCustomAttribute(candidate, typeof(RegisterAttribute), false);
                        if (register != null && (register.Name == javaName || register.Name == registered) || candidate.FullName == managed)
                            return found[javaName] = candidate;
                    }
                }
                return found[javaName] = null;
            }
        }

        private static IEnumerable<Type> Types(Assembly assembly)
        {
            try { return assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
        }
    }
}
