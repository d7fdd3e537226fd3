/*
 * Turns messages into bytes and back. ReadFrame cuts one whole message off a stream using the size
 * in its header, plus a trailing data length for codes in hsDynamicCodes; the Create methods build
 * frames in that layout, StructToBytes and BytesToStruct copy fixed structs through marshalling,
 * and the Send helpers hand frames to clsLIBGlobalVar.objTcpSocket, which must be set before any
 * of them is called.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using WELTEVIAGlobalObject;

namespace WELTEVIAStruct
{
    public static class clsStructOperation
    {
        /// <summary>
        /// Checked in ReadFrame before the frame buffer is allocated.
        /// </summary>
        public const int MaxDynamicDataLength = 64 * 1024 * 1024;

        /// <summary>
        /// Codes whose frames hold a 32-bit data length at offset 4 and that many bytes after the
        /// fixed part.
        /// </summary>
        static readonly HashSet<ushort> hsDynamicCodes = new HashSet<ushort>
        {
            (ushort)enumMessageCode.UserPasswordReset, (ushort)REQUEST_CODES.SYMBOL_REGISTRATION,
            (ushort)enumMessageCode.CancelAllOrders, (ushort)enumMessageCode.FlashMessage,
            (ushort)enumMessageCode.ErrorCodeDownload, (ushort)enumMessageCode.MeasurementUnitDownload,
            (ushort)enumMessageCode.SpotSymbolDownload, (ushort)enumMessageCode.LotDescriptionDownload,
            (ushort)enumMessageCode.BrokerageDownload, (ushort)enumMessageCode.TradingSessionDownload,
            (ushort)enumMessageCode.OrderBookDownload, (ushort)enumMessageCode.TradeBookDownload,
            (ushort)SendMessageType.NetPositionPrev, (ushort)SendMessageType.NetPositionAll,
            (ushort)SendMessageType.NetPositionToday, (ushort)SendMessageType.Surveillance,
            (ushort)enumMessageCode.NewsCategoryDownload, (ushort)enumMessageCode.NewsDownload,
            (ushort)enumMessageCode.SymbolInfoChanged, (ushort)enumMessageCode.BrokerageChanged
        };

        public static bool IsDynamicMessage(ushort code)
        {
            return hsDynamicCodes.Contains(code);
        }

        public static byte[] ReadFrame(Stream stream)
        {
            // Room for the basic header and, for dynamic codes, the length; only four bytes are
            // read before the code is known.
            byte[] bHead = new byte[8];
            // Ending here, between frames, returns null; ending anywhere later throws
            // EndOfStreamException.
            if (!ReadExact(stream, bHead, 0, 4, true))
                return null;
            int iSize = BinaryPrimitives.ReadUInt16LittleEndian(bHead);
            ushort code = BinaryPrimitives.ReadUInt16LittleEndian(bHead.AsSpan(2));
            int iRead = 4;
            int iTotal = iSize;
            if (IsDynamicMessage(code))
            {
                ReadExact(stream, bHead, 4, 4, false);
                iRead = 8;
                int iLength = BinaryPrimitives.ReadInt32LittleEndian(bHead.AsSpan(4));
                if (iSize < 8 || iLength < 0 || iLength > MaxDynamicDataLength)
                    throw new InvalidDataException("Bad dynamic message " + code + ": size " + iSize + ", length " + iLength);
                // For a dynamic frame the size covers only the fixed part: size 8 with length 20
                // gives a 28-byte frame.
                iTotal = iSize + iLength;
            }
            else if (iSize < 4)
                throw new InvalidDataException("Bad message " + code + ": size " + iSize);
            byte[] bMsg = new byte[iTotal];
            // Header bytes already read go in front, so the returned array is the complete frame.
            Array.Copy(bHead, bMsg, Math.Min(iRead, iTotal));
            if (iTotal > iRead)
                ReadExact(stream, bMsg, iRead, iTotal - iRead, false);
            return bMsg;
        }

        static bool ReadExact(Stream stream, byte[] buffer, int offset, int count, bool endAllowed)
        {
            int iDone = 0;
            while (iDone < count)
            {
                int n = stream.Read(buffer, offset + iDone, count - iDone);
                if (n == 0)
                {
                    // Only a stream that ends before any byte of the requested span counts as a
                    // clean end.
                    if (endAllowed && iDone == 0)
                        return false;
                    throw new EndOfStreamException("Link closed inside a message");
                }
                iDone += n;
            }
            return true;
        }

        public static byte[] StructToBytes<T>(T msg) where T : struct
        {
            int iSize = Marshal.SizeOf<T>();
            byte[] bData = new byte[iSize];
            IntPtr ptr = Marshal.AllocHGlobal(iSize);
            try
            {
                Marshal.StructureToPtr(msg, ptr, false);
                Marshal.Copy(ptr, bData, 0, iSize);
                // Releases anything the marshaller allocated for the fields before the unmanaged
                // buffer is freed.
                Marshal.DestroyStructure<T>(ptr);
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }
            return bData;
        }

        public static T BytesToStruct<T>(byte[] packet) where T : struct
        {
            // Pinned so the array cannot move while its address is used; the struct is read from
            // the array's start.
            GCHandle gch = GCHandle.Alloc(packet, GCHandleType.Pinned);
            try
            {
                return Marshal.PtrToStructure<T>(gch.AddrOfPinnedObject());
            }
            finally
            {
                gch.Free();
            }
        }

        public static byte[] CreateHeaderOnlyMessage(ushort code, int extra)
        {
            byte[] bMsg = new byte[4 + extra];
            // The size is the full length: extra 0 gives a 4-byte frame of size and code only.
            BinaryPrimitives.WriteUInt16LittleEndian(bMsg, (ushort)bMsg.Length);
            BinaryPrimitives.WriteUInt16LittleEndian(bMsg.AsSpan(2), code);
            return bMsg;
        }

        public static byte[] CreateDynamicMessage(ushort code, byte[] data)
        {
            byte[] bMsg = new byte[8 + data.Length];
            // Size 8 names the fixed part and the length at offset 4 the rest: 3 data bytes make
            // an 11-byte frame, which ReadFrame totals as 8 + 3.
            BinaryPrimitives.WriteUInt16LittleEndian(bMsg, 8);
            BinaryPrimitives.WriteUInt16LittleEndian(bMsg.AsSpan(2), code);
            BinaryPrimitives.WriteInt32LittleEndian(bMsg.AsSpan(4), data.Length);
            data.CopyTo(bMsg, 8);
            return bMsg;
        }

        public static byte[] CreateStructDataMessage<T>(T fixedPart, byte[] data) where T : struct
        {
            byte[] bFixed = StructToBytes(fixedPart);
            byte[] bMsg = new byte[bFixed.Length + data.Length];
            bFixed.CopyTo(bMsg, 0);
            // Replaces the struct's size with its marshalled length and writes the data length at
            // offset 4, keeping the code the caller set.
            BinaryPrimitives.WriteUInt16LittleEndian(bMsg, (ushort)bFixed.Length);
            BinaryPrimitives.WriteInt32LittleEndian(bMsg.AsSpan(4), data.Length);
            data.CopyTo(bMsg, bFixed.Length);
            return bMsg;
        }

        public static byte[] CreateDownloadRequest(ushort code, uint userId)
        {
            StructureDataType.DownloadRequest obj = new StructureDataType.DownloadRequest();
            obj.structMessageHeader.shMessageSize = (ushort)Marshal.SizeOf(obj);
            obj.structMessageHeader.shMessageCode = code;
            obj.iUserID = userId;
            return StructToBytes(obj);
        }

        public static void SendDownloadRequest(ushort code, uint userId)
        {
            TCPProxy objProxy = clsLIBGlobalVar.objTcpSocket;
            // Uses the state last given to SyncSocketConnected; Send throws SocketException if
            // that socket is missing or not connected.
            objProxy.Send(CreateDownloadRequest(code, userId), objProxy.ConnectedState);
        }

        public static byte[] GetDynamicDataBytes(byte[] packet)
        {
            // Expects the length at offset 4 and data from offset 8, the layout
            // CreateDynamicMessage writes.
            int iLength = BinaryPrimitives.ReadInt32LittleEndian(packet.AsSpan(4));
            byte[] bData = new byte[iLength];
            Array.Copy(packet, 8, bData, 0, iLength);
            return bData;
        }

        public static string GetDynamicDataString(byte[] packet)
        {
            return Encoding.UTF8.GetString(GetDynamicDataBytes(packet));
        }

        public static string GetDynamicDataString(byte[] packet, byte[] fixedPart, ushort fixedSize, int length)
        {
            // Decodes length bytes starting right after a fixed part of fixedSize bytes.
            return Encoding.UTF8.GetString(packet, fixedSize, length);
        }

        public static void SendDynamicDataStringMessage(ushort code, string text, clsTcpState state)
        {
            clsLIBGlobalVar.objTcpSocket.Send(CreateDynamicMessage(code, Encoding.UTF8.GetBytes(text)), state);
        }

        public static void SendDynamicDataStringMessage(ushort code, List<uint> ids, clsTcpState state)
        {
            // IDs go as comma-separated text, so 5 and 9 become "5,9"; an empty list sends no data
            // bytes.
            SendDynamicDataStringMessage(code, string.Join(",", ids), state);
        }

        public static void SendDynamicListJson<T>(ushort code, T data, clsTcpState state)
        {
            clsLIBGlobalVar.objTcpSocket.Send(CreateDynamicMessage(code, JsonClone.Serialize(data)), state);
        }
    }
}
