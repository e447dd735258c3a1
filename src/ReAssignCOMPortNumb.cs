using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Security.Permissions;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace ReAssignCOMPortNumb
{
    class ReadWriteArb
    {
        /// <summary>
        /// It starts as "" and not null. While only listing, newComPort is null, so the check at
        /// the top of the bus loop does not match at first.
        /// </summary>
        string stringComNumb = "";
        string newComPort;
        // Define byteCOMNameAbtr
        byte[] byteCOMNameAbtr;
        // Copy of COM Name Arbiter Content
        byte[] byteCopyNameAbtr = new byte[33];
        // List of FTDIBUS COM Values
        List<String> listCOMNumb = new List<String>();
        // Registy Address for FTDIBUS
        string mainAdd = @"SYSTEM\CurrentControlSet\Enum\FTDIBUS";
        // Regestry Address for COM Arbiter
        string ControlAdd = @"SYSTEM\CurrentControlSet\Control";
        RegistryKey mainKey = Registry.LocalMachine;
        RegistryPermission regPermission = new RegistryPermission(RegistryPermissionAccess.AllAccess, "HKEY_LOCAL_MACHINE");
        string currCOMPort;

        //Open each sub key folder in list
        private void openKeyFTDIBUS()
        {
            // Opens the main registry key for FTDI Bus
            RegistryKey mainKeyFTDIBUS = Registry.LocalMachine.OpenSubKey(mainAdd);
            // With no FTDIBUS key there is no adapter to list or change
            if (mainKeyFTDIBUS == null)
            {
                return;
            }
            // Goes through each string in the array of subkeys
            foreach (var subKeyBUSName in mainKeyFTDIBUS.GetSubKeyNames())
            {
                RegistryKey subKeyBUS = mainKeyFTDIBUS.OpenSubKey(subKeyBUSName);
                // The scan stops at the next bus entry once the last FriendlyName read equals
                // newComPort.
                if (newComPort == stringComNumb)
                {
                    subKeyBUS.Close();
                    break;
                }
                foreach (var subKeyBUSserialName in subKeyBUS.GetSubKeyNames())
                {
                    RegistryKey subKeyBUSserial = subKeyBUS.OpenSubKey(subKeyBUSserialName);
                    stringComNumb = (string)subKeyBUSserial.GetValue("FriendlyName");

                    // If there is no new com port set, list the current com ports
                    if (newComPort == null)
                    {
                         listCOMNumb.Add(stringComNumb);
                    }
                    else
                    {
                        if (stringComNumb == currCOMPort)
                        {
                            // The FriendlyName has the form "USB Serial Port (COMn)". Stripping it
                            // leaves "COMn" so it can be compared with the Portname value.
                            currCOMPort = currCOMPort.Replace("USB Serial Port ", "");
                            currCOMPort = currCOMPort.Replace("(", "");
                            currCOMPort = currCOMPort.Replace(")", "");
                            
                            foreach (var subSubKeyName in subKeyBUSserial.GetSubKeyNames())
                            {
                                if (subSubKeyName == "Device Parameters")
                                {
                                    RegistryKey subSubKey = subKeyBUSserial.OpenSubKey(subSubKeyName, true);
                                    String getPortValue = (string)subSubKey.GetValue("Portname");
                                    if (getPortValue == currCOMPort)
                                    {
                                        subSubKey.SetValue("Portname", newComPort);
                                        // Clearing stringComNumb keeps the outer check from
                                        // matching the last name read once the rename is done.
                                        stringComNumb = null;
                                        subSubKey.Close();
                                        break;
                                    }
                                    subSubKey.Close();
                                }
                            }                            
                        }
                    }
                    subKeyBUSserial.Close();
                }
                subKeyBUS.Close();
            }
            mainKeyFTDIBUS.Close();
        }

        // Open and get the value of COM Name Arbiter
        private void openCOMAbtr()
        {
            // If Control cannot be opened, byteCOMNameAbtr keeps its earlier value, which may be
            // null.
            RegistryKey ControlKey = mainKey.OpenSubKey(ControlAdd, true);
            if(ControlKey == null )
            {
                return;
            }
            // The subkey names are copied before Control is closed. The arbiter key is then
            // reopened by its full path.
            string[] setKeyName = ControlKey.GetSubKeyNames();
            ControlKey.Close();
            foreach (var subKeySetName in setKeyName)
            {
                if (subKeySetName.Equals("COM Name Arbiter"))
                {
                    string addKeys = ControlAdd + @"\COM Name Arbiter";
                    RegistryKey subKeyNameArbiter = mainKey.OpenSubKey(addKeys, true);
                    byteCOMNameAbtr = (byte[])subKeyNameArbiter.GetValue("ComDB");
                    subKeyNameArbiter.Close();
                    break;
                }
            }
        }

        // How the set com db value is determined
        private byte[] setComDB(byte[] COMNameAbtrValue)
        {
            double currPort = 0;
            double newPort = 0;
            // Remove the inital character and gets the part ending in a digit ex:COM10 -> 10
            Regex reg = new Regex(@"\d+");
            Match getCurrPort = reg.Match(currCOMPort);
            if (getCurrPort.Success)
            {
                // With no digits in the name, the port stays 0, cast becomes -1 and indexing the
                // array throws.
                currPort = Convert.ToDouble(getCurrPort.ToString());
            }

            Match getnewComPort = reg.Match(newComPort);
            if (getnewComPort.Success)
            {
                newPort = Convert.ToDouble(getnewComPort.ToString());
            }

            // Sets the port number input to the bit value
            // Calculation to find which bit it is
            double rtnBit = currPort / 8;
            int cast = (int)rtnBit;
            double add = currPort % 8;

            // Remove com by assigning ComName Abt to a 0
            if (add == 0)
            {
                cast--;
                byte rtnByte1 = COMNameAbtrValue[cast];
                //Convert to 000 binary then to actual # and shift and taking complement to remove
                byte rtnByteCast1 = (byte)((currPort - 1) % 8);
                // Clearing the old port comes before setting the new one, so when both are the
                // same port, the bit ends up set.
                rtnByte1 &= (byte)~(1 << rtnByteCast1);

                COMNameAbtrValue[cast] = rtnByte1;
            }
            else
            {
                byte rtnByte1 = COMNameAbtrValue[cast];
                //Convert to 000 binary then to actual # and shift and taking complement to remove
                byte rtnByteCast1 = (byte)(currPort % 8);
                // Subtraction binds tighter than the shift, so this shifts by (n%8)-1. For COM10
                // that is 1 << 1.
                rtnByte1 &= (byte)~(1 << rtnByteCast1 - 1);

                COMNameAbtrValue[cast] = rtnByte1;
            }
            
            // Add new com by assigning ComName Abt to a 1
            double rtnBitNew = newPort / 8;
            int castNew = (int)rtnBitNew;
            double addnew = newPort % 8;

            if (addnew == 0)
            {
                castNew--;
                byte rtnByte2 = COMNameAbtrValue[castNew];

                //Convert to 000 binary then to actual # and shift to add
                byte rtnByteCast2 = (byte)((newPort - 1) % 8);
                rtnByte2 |= (byte)(1 << rtnByteCast2);

                COMNameAbtrValue[castNew] = rtnByte2;
            }
            else
            {
                byte rtnByte2 = COMNameAbtrValue[castNew];

                //Convert to 000 binary then to actual # and shift to add
                byte rtnByteCast2 = (byte)(newPort % 8);
                rtnByte2 |= (byte)(1 << rtnByteCast2 - 1);

                COMNameAbtrValue[castNew] = rtnByte2;
            }
            return COMNameAbtrValue;
        }

        // Open and sets COM Name Arbiter to new Value
        private void openSetCOMAbtr()
        {
            RegistryKey ControlKey = mainKey.OpenSubKey(ControlAdd, true);
            if (ControlKey == null)
            {
                return; 
            }
            String[] setKeyName = ControlKey.GetSubKeyNames();
            ControlKey.Close();
            foreach (var subKeySetName in setKeyName)
            {
                if (subKeySetName.Equals("COM Name Arbiter"))
                {
                    string addKeys = ControlAdd + @"\COM Name Arbiter";
                    RegistryKey subKeyNameArbiter = mainKey.OpenSubKey(addKeys, true);
                    byteCOMNameAbtr = (byte[])subKeyNameArbiter.GetValue("ComDB");
                    //Set the value in the COM Name Arbiter
                    setComDB(byteCOMNameAbtr);
                    // The new ComDB is written only when the "COM Name Arbiter" subkey is present.
                    // Without it, nothing is stored.
                    subKeyNameArbiter.SetValue("ComDB", byteCOMNameAbtr);
                    subKeyNameArbiter.Close();
                    break;
                }
            }
        }

        // Checks which port is available
        private void getPorts()
        {
            // Holds the values of a bitsets values
            List<string> genPortCOMlist = new List<string>();
            // Opens and gets value of COM Name Arbiter
            openCOMAbtr();
            int COMname = 1;
            // Goes through each value in the COM Name Arbiter
            for (int i = 0; i < byteCOMNameAbtr.Length; i++)
            {
                // Splits the int bitset into char of bits
                // Convert.ToString writes the most significant bit first and drops leading zeros.
                // For 5 it gives "101".
                char[] bitSet = Convert.ToString(byteCOMNameAbtr[i], 2).ToCharArray();
                
                // Goes through each bit value
                genPortCOMlist.Clear();
                for (int j = 0; j < bitSet.Length; j++)
                {
                    // Places the individual bits into an string array
                    genPortCOMlist.Add(bitSet[j].ToString());
                }

                // Sets the values to each index, like a mirror
                genPortCOMlist.Reverse();
                if (genPortCOMlist.Count < 8)
                {
                    int lengthList = genPortCOMlist.Count;
                    for (int p = 0; p < 8 - lengthList; p++)
                    {
                        genPortCOMlist.Add("0");
                    }
                }
                // Creates the list of the available and not avaialable ports
                for (int k = 0; k < genPortCOMlist.Count; k++)
                {
                    // A clear bit is a free port and goes to AvailPortlist; a set bit is a port in use
                    // and goes to notAvailPortlist.
                    if (genPortCOMlist[k] == "0")
                    {
                        AvailPortlist.Add("COM" + COMname.ToString());
                    }
                    else if (genPortCOMlist[k] == "1")
                    {
                        notAvailPortlist.Add("COM" + COMname.ToString());
                    }
                    // COMname runs on across bytes, so bit k of byte i stands for COM(8*i+k+1).
                    COMname++;
                }
            }
        }
        // Used in edit port and uses the value set then sets it to the value needed in arbiter
        public void setStringCOM(string currCOMPort, string newComPort)
        {
            // currCOMPort must match a FriendlyName exactly for any Portname to be changed.
            this.currCOMPort = currCOMPort;
            this.newComPort = newComPort;
            openKeyFTDIBUS();
        }

        // Used in edit port to set the value of the COM Name Arbiter
        public byte[] setComDBValue(String newCOMPort, String currCOMPort)
        {
            // Only the digits of each name are used later, so both "COM5" and "USB Serial Port
            // (COM5)" give port 5.
            newComPort = newCOMPort;
            this.currCOMPort = currCOMPort;
            openSetCOMAbtr();
            return byteCOMNameAbtr;
        }

        // Gets all the Available Ports   
        private List<string> notAvailPortlist = new List<string>();
        private List<string> AvailPortlist = new List<string>();

        public List<string> getAvailPort()
        {
            // getPorts appends to both lists, so both are cleared first.
            AvailPortlist.Clear();
            notAvailPortlist.Clear();
            getPorts();
            return AvailPortlist;
        }
        // Gets the FriendlyName of each FTDIBUS port
        public List<string> getCOMNumb()
        {
            listCOMNumb.Clear();
            openKeyFTDIBUS();
            return listCOMNumb;
        }
        public List<string> getnotAvailPort()
        {
            notAvailPortlist.Clear();
            AvailPortlist.Clear();
            getPorts();
            return notAvailPortlist;
        }
    }

    static class Program
    {
        [STAThread]
        static void Main()
        {
            try
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new ReAssignCOMPortNumb());
            }
            catch (ObjectDisposedException)
            {
            }
        }
    }
}
