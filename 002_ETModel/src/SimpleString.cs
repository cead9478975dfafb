/*
 * Builds short strings from ints, longs and strings by concatenation in one shared StringBuilder,
 * then passes the result through Intern. Intern returns the string unchanged by default and places
 * it in the runtime intern pool only when removable is false. IsInterned looks in that pool first
 * and then in the static dictionary, which Clear empties under a lock.
 */
using System.Collections.Generic;
using System.Text;

public class SimpleString
{
    /// <summary>
    /// Lookup table that IsInterned consults after the runtime pool, with strings as both keys and
    /// values.
    /// </summary>
    static Dictionary<string, string> stringDic = new Dictionary<string, string>();
    /// <summary>
    /// One builder shared by every GetString overload; each overload locks it for the whole build,
    /// so concurrent callers cannot interleave their appends.
    /// </summary>
    static StringBuilder tempBuilder = new StringBuilder();
    /// <summary>
    /// Null returns null. With removable false the string enters the runtime intern pool, which
    /// keeps it for the life of the process and returns any equal string already there; with the
    /// default true the same instance comes back with no pooling.
    /// </summary>
    public static string Intern(string str, bool removable = true)
    {
        if (str == null)
        {
            return null;
        }
        if (!removable)
        {
            return string.Intern(str);
        }
        else
        {
            return str;
        }
    }

    /// <summary>
    /// Returns the runtime pool's instance if there is one, else the dictionary's value for an
    /// equal key, else null; it never adds an entry.
    /// </summary>
    public static string IsInterned(string str)
    {
        if (str == null)
        {
            return null;
        }
        string interned = string.IsInterned(str);
        if (interned != null)
        {
            return interned;
        }
        string result;
        if (stringDic.TryGetValue(str, out result))
        {
            return result;
        }
        return null;
    }

    public static void Clear()
    {
        lock (stringDic)
        {
            stringDic.Clear();
        }
    }

    public static string GetString(int a, bool removable = true)
    {
        lock (tempBuilder)
        {
            // Clearing before use discards any leftover text, and clearing after ToString leaves
            // the shared builder empty for the next caller.
            tempBuilder.Clear();
            tempBuilder.Append(a);
            string str = tempBuilder.ToString();
            tempBuilder.Clear();
            return Intern(str, removable);
        }
    }

    public static string GetString(int a, int b, bool removable = true)
    {
        lock (tempBuilder)
        {
            tempBuilder.Clear();
            // Values are joined with no separator, so (1, 23) and (12, 3) both give "123".
            tempBuilder.Append(a).Append(b);
            string str = tempBuilder.ToString();
            tempBuilder.Clear();
            return Intern(str, removable);
        }
    }

    public static string GetString(string a, string b, bool removable = true)
    {
        lock (tempBuilder)
        {
            tempBuilder.Clear();
            // A null string argument appends nothing, so GetString(null, "a") returns "a".
            tempBuilder.Append(a).Append(b);
            string str = tempBuilder.ToString();
            tempBuilder.Clear();
            return Intern(str, removable);
        }
    }

    public static string GetString(string a, string b, string c, bool removable = true)
    {
        lock (tempBuilder)
        {
            tempBuilder.Clear();
            tempBuilder.Append(a).Append(b).Append(c);
            string str = tempBuilder.ToString();
            tempBuilder.Clear();
            return Intern(str, removable);
        }
    }

    public static string GetString(string a, int b, bool removable = true)
    {
        lock (tempBuilder)
        {
            tempBuilder.Clear();
            tempBuilder.Append(a).Append(b);
            string str = tempBuilder.ToString();
            tempBuilder.Clear();
            return Intern(str, removable);
        }
    }

    public static string GetString(string a, long b, bool removable = true)
    {
        lock (tempBuilder)
        {
            tempBuilder.Clear();
            tempBuilder.Append(a).Append(b);
            string str = tempBuilder.ToString();
            tempBuilder.Clear();
            return Intern(str, removable);
        }
    }

    public static string GetString(int a, string b, bool removable = true)
    {
        lock (tempBuilder)
        {
            tempBuilder.Clear();
            tempBuilder.Append(a).Append(b);
            string str = tempBuilder.ToString();
            tempBuilder.Clear();
            return Intern(str, removable);
        }
    }

    public static string GetString(int a, string b, int c, bool removable = true)
    {
        lock (tempBuilder)
        {
            tempBuilder.Clear();
            tempBuilder.Append(a).Append(b).Append(c);
            string str = tempBuilder.ToString();
            tempBuilder.Clear();
            return Intern(str, removable);
        }
    }

    public static string GetString(int a, string b, string c, bool removable = true)
    {
        lock (tempBuilder)
        {
            tempBuilder.Clear();
            tempBuilder.Append(a).Append(b).Append(c);
            string str = tempBuilder.ToString();
            tempBuilder.Clear();
            return Intern(str, removable);
        }
    }

    public static string GetString(string a, int b, string c, bool removable = true)
    {
        lock (tempBuilder)
        {
            tempBuilder.Clear();
            tempBuilder.Append(a).Append(b).Append(c);
            string str = tempBuilder.ToString();
            tempBuilder.Clear();
            return Intern(str, removable);
        }
    }
}
