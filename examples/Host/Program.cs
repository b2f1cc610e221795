using System;
using System.IO;
using System.Linq;
using System.Reflection;

// Example host: creates a public class of the product by its full name, calls one of its public
// methods with the arguments given and prints the result.
//   Host.exe [-o file] Namespace.Class Method [arg ...] [+ Method [arg ...] ...]
// An argument "@path" passes the file's text (its bytes for a byte[] parameter, the loaded document
// for an XmlDocument, new Type(path) for a type built from a path such as X509Certificate2);
// "Namespace.Enum.Member" passes that value to an Enum or object parameter; "null" passes null;
// "new:Namespace.Class" passes a new object of that class; "call:Namespace.Class.Method:arg:..." the
// result of that static method called with those arguments; either may be followed by ";Prop.Sub=value"
// to set properties of the object passed; bool, int and enums are parsed.
public static class Program
{
    public static int Main(string[] args)
    {
        string output = null;
        if (args.Length > 1 && args[0] == "-o") { output = args[1]; args = args.Skip(2).ToArray(); }
        if (args.Length < 2) { Console.Error.WriteLine("Host.exe [-o file] Namespace.Class Method [arg ...]"); return 2; }
        string dir = AppDomain.CurrentDomain.BaseDirectory;
        foreach (string dll in Directory.GetFiles(dir, "*.dll"))
            try { Assembly.LoadFrom(dll); } catch { }
        Type type = FindType(args[0]);
        if (type == null) { Console.Error.WriteLine("type not found: " + args[0]); return 2; }
        // "+" between calls calls the next method on the same object (e.g. definirCertificadoUsuario, then a job).
        object target = null;
        int inicio = 1;
        for (int fim = 1; fim <= args.Length; fim++)
        {
            if (fim < args.Length && args[fim] != "+") continue;
            int rc = Call(type, ref target, args[inicio], args.Skip(inicio + 1).Take(fim - inicio - 1).ToArray(), output);
            if (rc != 0 || fim == args.Length) return rc;
            inicio = fim + 1;
        }
        return 0;
    }

    static int Call(Type type, ref object target, string name, string[] values, string output)
    {
        foreach (MethodInfo method in type.GetMethods().Where(m => m.Name == name && m.GetParameters().Length == values.Length))
        {
            object[] call;
            try { call = method.GetParameters().Select((p, i) => Convert(values[i], p.ParameterType)).ToArray(); }
            catch { continue; }
            // An overload whose parameter types do not take the objects made ("new:Type") is skipped.
            if (call.Where((a, i) => a != null && !method.GetParameters()[i].ParameterType.IsInstanceOfType(a)).Any()) continue;
            if (!method.IsStatic && target == null) target = Activator.CreateInstance(type);
            object result;
            try { result = method.Invoke(method.IsStatic ? null : target, call); }
            catch (TargetInvocationException e)
            {
                Console.Error.WriteLine(e.InnerException.GetType().FullName + ": " + e.InnerException.Message);
                return 1;
            }
            if (output != null && result is byte[]) File.WriteAllBytes(output, (byte[])result);
            else if (output != null) File.WriteAllText(output, System.Convert.ToString(result));
            else Console.WriteLine(result is byte[] ? System.Convert.ToBase64String((byte[])result) : result ?? "(null)");
            return 0;
        }
        Console.Error.WriteLine("no method " + name + " taking these " + values.Length + " arguments");
        return 2;
    }

    static Type FindType(string name)
    {
        return AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).FirstOrDefault(t => t != null);
    }

    static object Convert(string value, Type type)
    {
        if (value == "null") return null;
        if ((value.StartsWith("new:") || value.StartsWith("call:")) && value.Contains(";"))
        {
            string[] parts = value.Split(';');
            object made = Convert(parts[0], type);
            foreach (string[] set in parts.Skip(1).Select(a => a.Split('=')))
            {
                string[] path = set[0].Split('.');
                object owner = path.Take(path.Length - 1).Aggregate(made, (o, n) => o.GetType().GetProperty(n).GetValue(o));
                PropertyInfo property = owner.GetType().GetProperty(path.Last());
                property.SetValue(owner, Convert(set[1], property.PropertyType));
            }
            return made;
        }
        if (value.StartsWith("new:")) return Activator.CreateInstance(FindType(value.Substring(4)));
        if (value.StartsWith("@") && type == typeof(System.Xml.XmlDocument))
        { var doc = new System.Xml.XmlDocument(); doc.Load(value.Substring(1)); return doc; }
        if (value.StartsWith("@") && type.GetConstructor(new[] { typeof(string) }) != null)
            return Activator.CreateInstance(type, value.Substring(1));
        if (value.StartsWith("call:"))
        {
            string[] call = value.Substring(5).Split(':');
            int dot = call[0].LastIndexOf('.');
            MethodInfo method = FindType(call[0].Substring(0, dot)).GetMethods().First(m => m.IsStatic && m.Name == call[0].Substring(dot + 1) && m.GetParameters().Length == call.Length - 1);
            return method.Invoke(null, method.GetParameters().Select((p, i) => Convert(call[i + 1], p.ParameterType)).ToArray());
        }
        if (value.StartsWith("@"))
            return type == typeof(byte[]) ? (object)File.ReadAllBytes(value.Substring(1)) : File.ReadAllText(value.Substring(1));
        Type e = (type == typeof(Enum) || type == typeof(object)) && value.Contains(".") ? FindType(value.Substring(0, value.LastIndexOf('.'))) : null;
        if (e != null && e.IsEnum) return Enum.Parse(e, value.Substring(value.LastIndexOf('.') + 1));
        if (type == typeof(string) || type == typeof(object)) return value;
        if (type.IsEnum) return Enum.Parse(type, value);
        if (type == typeof(byte[])) return System.Convert.FromBase64String(value);
        return System.Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
    }
}
