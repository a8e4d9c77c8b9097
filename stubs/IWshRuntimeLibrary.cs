// Stand-in for the Windows Script Host object model (IWshRuntimeLibrary), a Windows COM library
// that Mono lacks. It holds only the members that Program.cs calls. Save() writes the shortcut as a
// Shell Link (.lnk) file in its plainest form after [MS-SHLLINK], little-endian.
using System;
using System.IO;
using System.Text;

namespace IWshRuntimeLibrary {
    public interface WshShell {
        object CreateShortcut(string PathLink);
    }

    public class WshShellClass : WshShell {
        public object CreateShortcut(string PathLink) {
            return new WshShortcut(PathLink);
        }
    }

    public interface IWshShortcut {
        string TargetPath { get; set; }
        string Description { get; set; }
        string WorkingDirectory { get; set; }
        void Save();
    }

    public class WshShortcut : IWshShortcut {
        private readonly string pathLink;

        public WshShortcut(string pathLink) {
            this.pathLink = pathLink;
        }

        public string TargetPath { get; set; }
        public string Description { get; set; }
        public string WorkingDirectory { get; set; }

        public void Save() {
            // LinkFlags: HasLinkInfo | IsUnicode, plus HasName and HasWorkingDir when set.
            int linkFlags = 0x2 | 0x80;
            if (Description != null) {
                linkFlags |= 0x4;
            }
            if (WorkingDirectory != null) {
                linkFlags |= 0x10;
            }
            byte[] localBasePath = Encoding.Default.GetBytes(TargetPath + "\0");
            int commonPathSuffixOffset = 0x2D + localBasePath.Length;
            using (BinaryWriter writer = new BinaryWriter(File.Create(pathLink))) {
                // ShellLinkHeader: size, CLSID, flags, attributes, three times, file size and icon
                // index (zero), ShowCommand normal, hot key and reserved (zero).
                writer.Write(0x4C);
                writer.Write(new Guid("00021401-0000-0000-C000-000000000046").ToByteArray());
                writer.Write(linkFlags);
                writer.Write(new byte[36]);
                writer.Write(1);
                writer.Write(new byte[12]);
                // LinkInfo: header, a VolumeID of a fixed drive with an empty label, the target
                // as LocalBasePath and an empty CommonPathSuffix.
                writer.Write(commonPathSuffixOffset + 1);
                writer.Write(0x1C);
                writer.Write(1);
                writer.Write(0x1C);
                writer.Write(0x2D);
                writer.Write(0);
                writer.Write(commonPathSuffixOffset);
                writer.Write(0x11);
                writer.Write(3);
                writer.Write(0);
                writer.Write(0x10);
                writer.Write((byte)0);
                writer.Write(localBasePath);
                writer.Write((byte)0);
                WriteStringData(writer, Description);
                WriteStringData(writer, WorkingDirectory);
            }
        }

        private static void WriteStringData(BinaryWriter writer, string value) {
            if (value != null) {
                writer.Write((ushort)value.Length);
                writer.Write(Encoding.Unicode.GetBytes(value));
            }
        }
    }
}
