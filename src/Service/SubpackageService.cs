/*
 * Cuts a device's pending byte data into 1024-byte packages and builds the command for one
 * requested package, with the package number and total count in front of the data.
 */
using System;
using System.Linq;
using LA_05_00_PublicPara;

namespace GalraRio.Service
{
    /// <summary>
    /// 分包下发:设备以0x42回复要的包号(1起,0为结束),按包号从设备待下发数据(UpdateLowComputerByteData)取出该包
    /// </summary>
    public static class SubpackageService
    {
        /// <summary>每包数据字节数</summary>
        public const int PackageSize = 1024;

        /// <summary>
        /// 取第index包的指令 {order, [包号Int32][总包数Int32][数据]};设备无待下发数据或包号越界时为null
        /// </summary>
        public static object[] GetOrder(int deviceIndex, int order, int index)
        {
            Device device = SystemCls.AllDevice?.FirstOrDefault(d => d != null && d.IndexNumber == deviceIndex);
            byte[] data = device?.UpdateLowComputerByteData;
            if (data == null || data.Length == 0) return null;
            // This is ceiling division. For 2500 bytes, (2500 + 1023) / 1024 = 3 packages.
            int count = (data.Length + PackageSize - 1) / PackageSize;
            // Package number 0, which the device sends to mean the end, returns null here, as does
            // any number above count.
            if (index < 1 || index > count) return null;
            int start = (index - 1) * PackageSize;
            // The last package can be short. For 2500 bytes, package 3 starts at 2048 and holds
            // 452 bytes.
            int len = Math.Min(PackageSize, data.Length - start);
            byte[] content = new byte[8 + len];
            // BitConverter writes in the platform's byte order, which is little-endian on x86, so
            // the device reads both Int32 headers in that order.
            BitConverter.GetBytes(index).CopyTo(content, 0);
            BitConverter.GetBytes(count).CopyTo(content, 4);
            Array.Copy(data, start, content, 8, len);
            return new object[] { order, content };
        }
    }
}
