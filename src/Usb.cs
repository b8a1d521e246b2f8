using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32.SafeHandles;

namespace MiveZa
{
    // One downstream port of a USB hub.
    internal class UsbPort
    {
        public int Hub, Port;
        public string Device = "";
        public bool Connected;
        // Unknown (the IOCTL is missing before Windows 8) counts as a port the user can reach.
        public bool UserConnectable = true;
        public int Speed;   // USB_DEVICE_SPEED: 0 low, 1 full, 2 high, 3 SuperSpeed; 4 SuperSpeed+
    }

    // The USB port map: every hub interface from setupapi, then each port through the hub IOCTLs.
    internal static class Usb
    {
        static Guid HubInterface = new Guid("f18a0e88-c30c-11d0-8815-00a0c906bed8"); // GUID_DEVINTERFACE_USB_HUB
        const uint IOCTL_USB_GET_NODE_INFORMATION = 0x220408;
        const uint IOCTL_USB_GET_DESCRIPTOR_FROM_NODE_CONNECTION = 0x220410;
        const uint IOCTL_USB_GET_NODE_CONNECTION_INFORMATION_EX = 0x220448;
        const uint IOCTL_USB_GET_PORT_CONNECTOR_PROPERTIES = 0x220454;
        const uint IOCTL_USB_GET_NODE_CONNECTION_INFORMATION_EX_V2 = 0x22045C;

        public static List<UsbPort> Ports()
        {
            var list = new List<UsbPort>();
            IntPtr set = Native.SetupDiGetClassDevs(ref HubInterface, IntPtr.Zero, IntPtr.Zero, Native.DIGCF_PRESENT | Native.DIGCF_DEVICEINTERFACE);
            if (set == IntPtr.Zero || set == (IntPtr)(-1)) return list;
            try
            {
                var data = new Native.SP_DEVICE_INTERFACE_DATA();
                data.cbSize = (uint)Marshal.SizeOf(typeof(Native.SP_DEVICE_INTERFACE_DATA));
                for (uint i = 0; Native.SetupDiEnumDeviceInterfaces(set, IntPtr.Zero, ref HubInterface, i, ref data); i++)
                {
                    string path = DevicePath(set, ref data);
                    if (path != null) ReadHub(path, (int)i + 1, list);
                }
            }
            finally { Native.SetupDiDestroyDeviceInfoList(set); }
            return list;
        }

        static string DevicePath(IntPtr set, ref Native.SP_DEVICE_INTERFACE_DATA data)
        {
            int size;
            Native.SetupDiGetDeviceInterfaceDetail(set, ref data, IntPtr.Zero, 0, out size, IntPtr.Zero);
            if (size <= 0) return null;
            IntPtr buf = Marshal.AllocHGlobal(size);
            try
            {
                // cbSize of SP_DEVICE_INTERFACE_DETAIL_DATA_W: 8 on 64-bit, 6 on 32-bit; the path
                // follows the 4-byte field.
                Marshal.WriteInt32(buf, IntPtr.Size == 8 ? 8 : 6);
                if (!Native.SetupDiGetDeviceInterfaceDetail(set, ref data, buf, size, out size, IntPtr.Zero)) return null;
                return Marshal.PtrToStringUni(buf + 4);
            }
            finally { Marshal.FreeHGlobal(buf); }
        }

        static void ReadHub(string path, int hub, List<UsbPort> list)
        {
            // GENERIC_WRITE, FILE_SHARE_WRITE, OPEN_EXISTING: what the hub IOCTLs ask for.
            using (SafeFileHandle h = Native.CreateFile(path, 0x40000000, 2, IntPtr.Zero, 3, 0, IntPtr.Zero))
            {
                if (h.IsInvalid) return;
                byte[] node = new byte[80];
                int ret;
                if (!Native.DeviceIoControl(h, IOCTL_USB_GET_NODE_INFORMATION, node, node.Length, node, node.Length, out ret, IntPtr.Zero)) return;
                // USB_NODE_INFORMATION: NodeType (4 bytes), then the hub descriptor, whose third
                // byte is bNumberOfPorts.
                int count = node[6];
                for (int port = 1; port <= count; port++)
                {
                    var p = new UsbPort { Hub = hub, Port = port };
                    // USB_NODE_CONNECTION_INFORMATION_EX (packed, 35 bytes) and room for 30 pipes.
                    byte[] ci = new byte[35 + 30 * 11];
                    BitConverter.GetBytes(port).CopyTo(ci, 0);
                    if (Native.DeviceIoControl(h, IOCTL_USB_GET_NODE_CONNECTION_INFORMATION_EX, ci, ci.Length, ci, ci.Length, out ret, IntPtr.Zero))
                    {
                        p.Connected = BitConverter.ToInt32(ci, 31) == 1;   // ConnectionStatus: DeviceConnected
                        p.Speed = ci[23];
                        // The device descriptor starts at 4: idVendor at +8, idProduct at +10, iProduct at +15.
                        if (p.Connected)
                            p.Device = Product(h, port, ci[19]) ?? "USB " + BitConverter.ToUInt16(ci, 12).ToString("x4") + ":" + BitConverter.ToUInt16(ci, 14).ToString("x4");
                    }
                    // USB_PORT_CONNECTOR_PROPERTIES: index, actual length, then the property bits.
                    byte[] cp = new byte[256];
                    BitConverter.GetBytes(port).CopyTo(cp, 0);
                    if (Native.DeviceIoControl(h, IOCTL_USB_GET_PORT_CONNECTOR_PROPERTIES, cp, cp.Length, cp, cp.Length, out ret, IntPtr.Zero))
                        p.UserConnectable = (cp[8] & 1) != 0;   // PortIsUserConnectable
                    // USB_NODE_CONNECTION_INFORMATION_EX_V2: asks about USB 3 and reads the speed flags.
                    byte[] v2 = new byte[16];
                    BitConverter.GetBytes(port).CopyTo(v2, 0);
                    BitConverter.GetBytes(16).CopyTo(v2, 4);
                    BitConverter.GetBytes(4).CopyTo(v2, 8);  // Usb300
                    if (p.Connected && Native.DeviceIoControl(h, IOCTL_USB_GET_NODE_CONNECTION_INFORMATION_EX_V2, v2, v2.Length, v2, v2.Length, out ret, IntPtr.Zero))
                    {
                        uint flags = BitConverter.ToUInt32(v2, 12);
                        if ((flags & 4) != 0) p.Speed = 4;        // operating at SuperSpeedPlus
                        else if ((flags & 1) != 0) p.Speed = 3;   // operating at SuperSpeed
                    }
                    list.Add(p);
                }
            }
        }

        // The device's product string descriptor (US English), or null when it has none.
        static string Product(SafeFileHandle h, int port, byte index)
        {
            if (index == 0) return null;
            // USB_DESCRIPTOR_REQUEST: ConnectionIndex, an 8-byte setup packet, then the data.
            byte[] req = new byte[12 + 255];
            BitConverter.GetBytes(port).CopyTo(req, 0);
            req[4] = 0x80;                                          // device to host
            req[5] = 6;                                             // GET_DESCRIPTOR
            BitConverter.GetBytes((ushort)(0x0300 | index)).CopyTo(req, 6);   // string descriptor
            BitConverter.GetBytes((ushort)0x0409).CopyTo(req, 8);
            BitConverter.GetBytes((ushort)255).CopyTo(req, 10);
            int ret;
            if (!Native.DeviceIoControl(h, IOCTL_USB_GET_DESCRIPTOR_FROM_NODE_CONNECTION, req, req.Length, req, req.Length, out ret, IntPtr.Zero)) return null;
            int len = Math.Min(req[12], ret - 12);
            if (len <= 2 || req[13] != 3) return null;
            string s = Encoding.Unicode.GetString(req, 14, len - 2).Trim('\0', ' ');
            return s == "" ? null : s;
        }

        public static string SpeedName(UsbPort p)
        {
            switch (p.Speed)
            {
                case 0: return "USB 1.0 · " + Ui.Num(1.5, 1) + " Mbit/s";
                case 1: return "USB 1.1 · 12 Mbit/s";
                case 2: return "USB 2.0 · 480 Mbit/s";
                case 3: return "USB 3 · 5 Gbit/s";
                default: return "USB 3 · 10 Gbit/s";
            }
        }
    }
}
