/*
 * Picks a version folder under the "app" directory beside this executable and runs its core
 * program there, passing on the rest of this process's command line unchanged. Main first asks
 * ZCurrent for the version named in the "current" file, then falls back to Najvyssia, which ranks
 * folder names by their Cislo value; both check names with OkVerzia first. The child is awaited
 * and its exit code returned, while 3 and 4 mark a missing core program or a failed start.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

internal static class Launcher
{
    const string CORE = "ExactCut-core.exe";

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    static extern int MessageBoxW(IntPtr hWnd, string text, string caption, uint type);

    // verzia: len číslice a bodky, segment max. 5 číslic, spolu max. 23 znakov
    static bool OkVerzia(string s)
    {
        // Four segments of five digits plus three dots give exactly the 23-character cap.
        if (string.IsNullOrEmpty(s) || s.Length > 23)
        {
            return false;
        }
        int seg = 0;
        foreach (char ch in s)
        {
            if (ch == '.')
            {
                // An empty segment from a leading or doubled dot is rejected here; the final check
                // rejects a trailing dot.
                if (seg == 0)
                {
                    return false;
                }
                seg = 0;
                continue;
            }
            if (ch >= '0' && ch <= '9')
            {
                if (++seg > 5)
                {
                    return false;
                }
                continue;
            }
            return false;
        }
        return seg > 0;
    }

    /// <summary>
    /// Packs the first four segments into base 100000 and pads missing ones, so "1.2" gives
    /// (1*100000+2)*100000*100000 and ranks above "1.1.9"; segments after the fourth are ignored.
    /// </summary>
    static decimal Cislo(string s)
    {
        decimal v = 0;
        int n = 0;
        foreach (string part in s.Split('.'))
        {
            if (n++ >= 4)
            {
                break;
            }
            v = v * 100000 + long.Parse(part);
        }
        while (n++ < 4)
        {
            v *= 100000;
        }
        return v;
    }

    static string ZCurrent(string apps)
    {
        try
        {
            // Trim removes surrounding whitespace such as a trailing newline; any read failure
            // yields null, so Main falls back to Najvyssia.
            string v = File.ReadAllText(Path.Combine(apps, "current")).Trim();
            if (!OkVerzia(v))
            {
                return null;
            }
            string exe = Path.Combine(Path.Combine(apps, v), CORE);
            return File.Exists(exe) ? exe : null;
        }
        catch (Exception)
        {
            return null;
        }
    }

    static string Najvyssia(string apps)
    {
        string best = null;
        decimal bestNum = -1;
        try
        {
            foreach (string dir in Directory.GetDirectories(apps))
            {
                string v = Path.GetFileName(dir);
                if (!OkVerzia(v))
                {
                    continue;
                }
                string exe = Path.Combine(dir, CORE);
                if (!File.Exists(exe))
                {
                    continue;
                }
                decimal num = Cislo(v);
                // The strict comparison keeps the first folder found when two names rank equal,
                // such as "1.0" and "1".
                if (num > bestNum)
                {
                    bestNum = num;
                    best = exe;
                }
            }
        }
        catch (Exception)
        {
            // A failure during enumeration discards any folder already found.
            return null;
        }
        return best;
    }

    // surové command line BEZ prvého (naším) argumentu, bez re-escapovania:
    // presne to, čo OS doručil — exe cesta je v kvótach, potom volná viacslovná cesta
    static string SuroveArgumenty()
    {
        string cmd = Environment.CommandLine;
        // Skips the first token, the executable path, either through its closing quote or up to
        // the first space or tab.
        int p = 0;
        if (p < cmd.Length && cmd[p] == '"')
        {
            for (p++; p < cmd.Length && cmd[p] != '"'; p++)
            {
            }
            if (p < cmd.Length)
            {
                p++;
            }
        }
        else
        {
            while (p < cmd.Length && cmd[p] != ' ' && cmd[p] != '\t')
            {
                p++;
            }
        }
        // TrimStart removes leading whitespace; the rest is passed on without re-escaping.
        return cmd.Substring(p).TrimStart();
    }

    static int Main()
    {
        string here = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        string apps = Path.Combine(here, "app");

        string target = ZCurrent(apps) ?? Najvyssia(apps);
        if (target == null)
        {
            MessageBoxW(IntPtr.Zero,
                "ExactCut sa nedá spustiť — inštalácia je poškodená (chýba " +
                string.Join(Path.DirectorySeparatorChar.ToString(), apps, "<verzia>", CORE) +
                ").\n\nPreinštaluj program z inštalátora.",
                "ExactCut", 0x10);
            return 3;
        }

        try
        {
            var psi = new ProcessStartInfo(target, SuroveArgumenty());
            psi.UseShellExecute = false;
            // The child runs with its own version folder as its working directory.
            psi.WorkingDirectory = Path.GetDirectoryName(target);
            using (Process p = Process.Start(psi))
            {
                // This process stays alive until the child exits, so the child's exit code can be
                // returned as its own.
                p.WaitForExit();
                return p.ExitCode;
            }
        }
        catch (Exception e)
        {
            MessageBoxW(IntPtr.Zero,
                "ExactCut sa nepodarilo spustiť:\n" + target + "\n\n" + e.Message,
                "ExactCut", 0x10);
            return 4;
        }
    }
}
