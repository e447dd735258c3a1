/*
 * Tests drive the form and ReadWriteArb against Mono's file-backed registry. The static
 * constructor first copies stubs/registry into a scratch folder. The helpers read a control's
 * items by Name and read or write one value under an HKLM key. getValue clones byte arrays, so a
 * saved ComDB snapshot stays independent of later reads. Each test saves what it changes and
 * restores it in finally, so the fixed expected values hold in any order.
 */
using Microsoft.Win32;
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace ReAssignCOMPortNumb.Tests
{
    // The tests share Mono's registry, so they stay in one class and run one after another.
    // Each sets back what it changes.
    public class ReAssignCOMPortNumbTests
    {
        /// <summary>
        /// Device Parameters key of one stub FTDIBUS adapter; its Portname starts as COM5.
        /// </summary>
        const string portKey = @"SYSTEM\CurrentControlSet\Enum\FTDIBUS\vid_0403+pid_6001+ft4d5e6fa\0000\Device Parameters";
        /// <summary>
        /// Holds ComDB, where port n is bit (n-1)%8 of byte (n-1)/8.
        /// </summary>
        const string arbiterKey = @"SYSTEM\CurrentControlSet\Control\COM Name Arbiter";

        // Mono reads MONO_REGISTRY_PATH once, so it points at a scratch copy of stubs/registry
        // before the first registry access.
        static ReAssignCOMPortNumbTests()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the test binary folder. TrimEnd('/') makes GetDirectoryName drop a
            // whole folder rather than only a trailing slash. If no stubs/registry folder is
            // found, dir becomes null and Path.Combine throws.
            while (!Directory.Exists(Path.Combine(dir, "stubs", "registry")))
            {
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            }
            string scratch = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            // The scratch path does not exist yet, so cp creates it as a copy of the registry
            // folder and the checked-in stubs are never written. WaitForExit makes sure the copy
            // is done before Mono reads the path.
            Process.Start("cp", "-a \"" + Path.Combine(dir, "stubs", "registry") + "\" " + scratch).WaitForExit();
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", scratch);
        }

        static string[] items(Form form, string name)
        {
            Control control = form.Controls.Find(name, true)[0];
            // The ComboBox and ListBox item collections both implement IList, so one cast covers
            // both kinds of control.
            IList list = control is ComboBox ? (IList)((ComboBox)control).Items : ((ListBox)control).Items;
            return list.Cast<object>().Select(item => item.ToString()).ToArray();
        }

        static object getValue(string key, string name)
        {
            using (RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(key))
            {
                object value = registryKey.GetValue(name);
                return value is byte[] ? ((byte[])value).Clone() : value;
            }
        }

        static void setValue(string key, string name, object value)
        {
            using (RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(key, true))
            {
                registryKey.SetValue(name, value);
            }
        }

        [Fact]
        public void windowListsAdaptersFreePortsAndPortsInUse()
        {
            using (ReAssignCOMPortNumb form = new ReAssignCOMPortNumb())
            {
                form.Show();
                // Sorted because the order in which adapters are listed is not part of the check.
                Assert.Equal(new[] { "USB Serial Port (COM3)", "USB Serial Port (COM5)" }, items(form, "comboBoxCurrPort").OrderBy(name => name));
                string[] freePorts = items(form, "comboBoxNewPort");
                // COM1, COM3 and COM5 are in use, so the first four free ports are COM2, COM4,
                // COM6 and COM7.
                Assert.Equal(new[] { "COM2", "COM4", "COM6", "COM7" }, freePorts.Take(4));
                // 32 ComDB bytes give 256 ports, and 3 of them are in use: 256 - 3 = 253.
                Assert.Equal(32 * 8 - 3, freePorts.Length);
                Assert.Equal(new[] { "COM1", "COM3", "COM5" }, items(form, "listBoxUsedPorts"));
            }
            // With the adapters' folder in the scratch registry moved aside, there is no FTDIBUS key
            string busDir = Path.Combine(Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH"), "LocalMachine", "system", "currentcontrolset", "enum", "ftdibus");
            // Without the FTDIBUS key, the adapter list must be empty while the in-use list still
            // comes from ComDB.
            Directory.Move(busDir, busDir + ".aside");
            try
            {
                using (ReAssignCOMPortNumb form = new ReAssignCOMPortNumb())
                {
                    form.Show();
                    Assert.Empty(items(form, "comboBoxCurrPort"));
                    Assert.Equal(new[] { "COM1", "COM3", "COM5" }, items(form, "listBoxUsedPorts"));
                }
            }
            finally
            {
                Directory.Move(busDir + ".aside", busDir);
            }
        }

        [Fact]
        public void changeButtonRewritesPortnameAndMovesComDBBit()
        {
            byte[] comDB = (byte[])getValue(arbiterKey, "ComDB");
            try
            {
                using (ReAssignCOMPortNumb form = new ReAssignCOMPortNumb())
                {
                    form.Show();
                    ComboBox comboBoxCurrPort = (ComboBox)form.Controls.Find("comboBoxCurrPort", true)[0];
                    ComboBox comboBoxNewPort = (ComboBox)form.Controls.Find("comboBoxNewPort", true)[0];
                    // Setting SelectedItem to a string that is not in Items leaves it null, which
                    // the asserts below catch.
                    comboBoxCurrPort.SelectedItem = "USB Serial Port (COM5)";
                    comboBoxNewPort.SelectedItem = "COM12";
                    // With nothing chosen the button would show a message box and wait
                    Assert.NotNull(comboBoxCurrPort.SelectedItem);
                    Assert.NotNull(comboBoxNewPort.SelectedItem);
                    ((Button)form.Controls.Find("buttonChange", true)[0]).PerformClick();
                    // COM5 is freed and COM12 is taken, and the list stays in ascending port
                    // order.
                    Assert.Equal(new[] { "COM1", "COM3", "COM12" }, items(form, "listBoxUsedPorts"));
                    Assert.Contains("COM5", items(form, "comboBoxNewPort"));
                }
                Assert.Equal("COM12", getValue(portKey, "Portname"));
                // COM5 is bit 4 of byte 0 and COM12 bit 3 of byte 1
                Assert.Equal(new byte[] { 0x05, 0x08 }, ((byte[])getValue(arbiterKey, "ComDB")).Take(2));
            }
            finally
            {
                // Puts back the stub starting values, so the other tests see COM5 and the original
                // ComDB.
                setValue(portKey, "Portname", "COM5");
                setValue(arbiterKey, "ComDB", comDB);
            }
        }

        [Fact]
        public void setComDBValueMovesBitOfPortsOnAndOffMultiplesOf8()
        {
            byte[] comDB = (byte[])getValue(arbiterKey, "ComDB");
            try
            {
                // COM8 is the last bit of byte 0
                new ReadWriteArb().setComDBValue("COM8", "COM5");
                // 0x05 | 0x80 = 0x85: COM1 and COM3 stay set, COM8 (n-1 = 7) sets the top bit, and
                // COM5's 0x10 is cleared.
                Assert.Equal(new byte[] { 0x85, 0x00 }, ((byte[])getValue(arbiterKey, "ComDB")).Take(2));
                // COM10 is bit 1 of byte 1
                new ReadWriteArb().setComDBValue("COM10", "COM8");
                // COM10 gives n-1 = 9, which is byte 1, bit 1 (0x02), and clearing COM8 brings
                // byte 0 back to 0x05.
                Assert.Equal(new byte[] { 0x05, 0x02 }, ((byte[])getValue(arbiterKey, "ComDB")).Take(2));
            }
            finally
            {
                setValue(arbiterKey, "ComDB", comDB);
            }
        }
    }
}
