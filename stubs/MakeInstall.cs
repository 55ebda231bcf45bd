// Stand-in for a SCADA installation, which cannot be had here: writes a sample one into the folder
// given. bin/ holds torleren32.exe, PROTDIR.DBF (dBASE III, a TAG column) with the tags of
// install.txt and a driver DLL of the file version install.txt gives for each (built with mcs). The
// registry that MONO_REGISTRY_PATH names gets the keys the 7.10 search reads, pointing at an INI
// file whose [CtEdit] Bin is the bin folder, written Windows-style.
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using Microsoft.Win32;

class MakeInstall
{
    static void Main(string[] args)
    {
        string root = Path.GetFullPath(args[0]);
        string bin = Path.Combine(root, "bin");
        Directory.CreateDirectory(bin);
        File.WriteAllText(Path.Combine(bin, "torleren32.exe"), "SCADA stand-in\n");
        StringBuilder tags = new StringBuilder();
        int count = 0;
        foreach (string line in File.ReadAllLines(args[1]))
        {
            string[] parts = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != 2 || line.StartsWith("#"))
            {
                continue;
            }
            tags.Append(' ').Append(parts[0].PadRight(16));
            count++;
            string source = Path.Combine(bin, "version.cs");
            File.WriteAllText(source, "[assembly: System.Reflection.AssemblyFileVersion(\"" + parts[1] + "\")]\n");
            string dll = Path.Combine(bin, parts[0].TrimEnd("0123456789".ToCharArray()) + ".dll");
            Process mcs = Process.Start("mcs", "-target:library -out:" + dll + " " + source);
            mcs.WaitForExit();
            File.Delete(source);
        }
        writeDbf(Path.Combine(bin, "PROTDIR.DBF"), count, tags.ToString());
        string ini = Path.Combine(root, "torleren.ini");
        File.WriteAllText(ini, "[CtEdit]\nBin=" + root + "\\bin\n");
        using (RegistryKey build = Registry.LocalMachine.CreateSubKey(@"Software\Torleren\SCADA Installs\7.10\0"))
        {
            build.SetValue("DefaultINIPath", ini);
        }
    }

    // One character field TAG of 16 bytes; records are the deletion flag and the field.
    static void writeDbf(string path, int count, string records)
    {
        byte[] header = new byte[65];
        header[0] = 3;
        BitConverter.GetBytes(count).CopyTo(header, 4);
        BitConverter.GetBytes((short)65).CopyTo(header, 8);
        BitConverter.GetBytes((short)17).CopyTo(header, 10);
        Encoding.ASCII.GetBytes("TAG").CopyTo(header, 32);
        header[43] = (byte)'C';
        header[48] = 16;
        header[64] = 0x0D;
        using (FileStream file = File.Create(path))
        {
            file.Write(header, 0, header.Length);
            byte[] data = Encoding.ASCII.GetBytes(records + "\x1A");
            file.Write(data, 0, data.Length);
        }
    }
}
