/*
 * Tests the shared library against a real loopback socket and on its own. The socket tests pair a
 * TCPProxy client with a raw server-side Socket accepted from a TcpListener on a port the OS
 * picks. Messages sent through the proxy come back from an echo thread. The proxy's events push
 * what arrives into a blocking queue, so the test thread can wait on it with a timeout. Several
 * tests set static globals in clsLIBGlobalVar (proxy, state, error-code dictionary), and some
 * clear them again afterwards. The rest check epoch-second conversion, date text under a foreign
 * culture and the single-letter code lookups.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using WELTEVIACommonLIB;
using WELTEVIAGlobalObject;
using WELTEVIAGlobalObject.Network;
using WELTEVIAStruct;
using Xunit;
using static WELTEVIAStruct.StructureDataType;

public class LibTests
{
    /// <summary>
    /// Opens one client connection and returns the proxy, its state and the matching server-side
    /// socket. SyncConnect has already finished, so the connection is waiting in the listener's
    /// backlog and AcceptSocket returns it without blocking. A null state means the connect failed,
    /// and the assert stops the test there.
    /// </summary>
    static (TCPProxy, clsTcpState, Socket) Connect(TcpListener listener)
    {
        TCPProxy proxy = new TCPProxy();
        clsTcpState state = proxy.SyncConnect("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port, ProtocolType.IP);
        Assert.NotNull(state);
        return (proxy, state, listener.AcceptSocket());
    }

    [Fact]
    public void StructAndDynamicMessagesEchoBackOnePerEvent()
    {
        // Port 0 lets the OS choose a free port; Connect reads the real one back from
        // LocalEndpoint.
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var (proxy, state, peer) = Connect(listener);
        // Echo server with a 7-byte buffer, so each message goes back as many tiny sends. The
        // proxy must rebuild whole messages and not count on one read per message. Receive
        // returning 0 or a SocketException after teardown ends the loop. As a background thread it
        // cannot keep the test process alive.
        new Thread(() =>
        {
            byte[] buf = new byte[7];
            int n;
            try { while ((n = peer.Receive(buf)) > 0) peer.Send(buf, n, SocketFlags.None); } catch (SocketException) { }
        }) { IsBackground = true }.Start();
        // The events fire off the test thread; the blocking queue hands each (message code,
        // packet) pair across and lets TryTake wait with a timeout.
        BlockingCollection<(ushort, byte[])> got = new BlockingCollection<(ushort, byte[])>();
        proxy.OnSocketDataArrival += (code, packet, st) => got.Add((code, packet));
        // SendDynamicListJson below is given only the state, not a proxy, so the global proxy is
        // set before it is called.
        clsLIBGlobalVar.objTcpSocket = proxy;
        proxy.SyncSocketConnected(state);
        // Seeded with a large value so the assert at the end shows that receiving traffic resets
        // it to 0.
        proxy.LastLoginRecivedDurationMs = 99999;

        OrderEntry order = new OrderEntry { iUserID = 7, iSymbolID = 3, iQty = 2, fPrice = 2450.5f, cOrderType = 'L', cBuyOrSell = 'B', sRemark = "first order" };
        order.structMessageHeader.shMessageCode = (ushort)enumMessageCode.OrderEntry;
        // The header carries the marshalled size of the whole struct, so the receiver can tell
        // where this message ends.
        order.structMessageHeader.shMessageSize = (ushort)System.Runtime.InteropServices.Marshal.SizeOf(order);
        proxy.Send(order, state);
        // 300 values (1000003, 2000006, … 300000900) make a JSON body many times larger than the
        // 7-byte echo buffer.
        ulong[] orders = Enumerable.Range(1, 300).Select(i => (ulong)i * 1000003UL).ToArray();
        clsStructOperation.SendDynamicListJson((ushort)enumMessageCode.CancelAllOrders, orders, state);

        // Exactly two events are expected: one per message, each within 5 s. The 300 ms wait that
        // follows must find nothing, so fragments or duplicates are not raised as extra messages.
        Assert.True(got.TryTake(out var first, 5000));
        Assert.True(got.TryTake(out var second, 5000));
        Assert.False(got.TryTake(out _, 300));
        Assert.Equal((ushort)enumMessageCode.OrderEntry, first.Item1);
        // The delivered packet is the full frame, header included, byte for byte as it was sent.
        Assert.Equal(clsStructOperation.StructToBytes(order), first.Item2);
        OrderEntry back = clsStructOperation.BytesToStruct<OrderEntry>(first.Item2);
        Assert.Equal("first order", back.sRemark);
        Assert.Equal('B', back.cBuyOrSell);
        Assert.Equal((ushort)enumMessageCode.CancelAllOrders, second.Item1);
        // The dynamic message is checked twice: its bytes match a frame rebuilt from the same
        // JSON, and its payload deserializes back to the original array.
        Assert.Equal(clsStructOperation.CreateDynamicMessage(160, JsonClone.Serialize(orders)), second.Item2);
        Assert.Equal(orders, JsonClone.Deserialize<ulong[]>(clsStructOperation.GetDynamicDataBytes(second.Item2)));
        Assert.Equal(0, proxy.LastLoginRecivedDurationMs);
        proxy.DisconnectClient(state);
        peer.Close();
        listener.Stop();
    }

    [Fact]
    public void PeerCloseRaisesClosedOnceAndLocalDisconnectDoesNot()
    {
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        try
        {
            var (proxy, state, peer) = Connect(listener);
            int closed = 0;
            // The handler also checks that the event reports the very state object that was
            // connected.
            proxy.OnSocketConnectionClosed += st => { Assert.Same(state, st); Interlocked.Increment(ref closed); };
            clsLIBGlobalVar.objTcpState = state;
            proxy.SyncSocketConnected(state);
            peer.Close();
            // SpinUntil waits up to 5 s for the first raise, and the 300 ms sleep gives a
            // duplicate raise time to show up before the count is checked.
            SpinWait.SpinUntil(() => closed > 0, 5000);
            Thread.Sleep(300);
            Assert.Equal(1, closed);

            var (proxy2, state2, peer2) = Connect(listener);
            int closed2 = 0;
            proxy2.OnSocketConnectionClosed += st => Interlocked.Increment(ref closed2);
            clsLIBGlobalVar.objTcpState = state2;
            proxy2.SyncSocketConnected(state2);
            // The second DisconnectClient call on an already closed state must not throw.
            proxy2.DisconnectClient(state2);
            proxy2.DisconnectClient(state2);
            // Receive returning 0 on the peer means the proxy did an orderly shutdown.
            Assert.Equal(0, peer2.Receive(new byte[4]));
            Thread.Sleep(300);
            // A disconnect started locally must not raise OnSocketConnectionClosed; only a close
            // from the peer does.
            Assert.Equal(0, closed2);
            Assert.Throws<SocketException>(() => proxy2.Send(new byte[4], state2));
            peer2.Close();
        }
        finally
        {
            // Cleared so later tests do not see this test's disposed state through the global.
            clsLIBGlobalVar.objTcpState = null;
            listener.Stop();
        }
    }

    [Fact]
    public void SecondsRoundTripAndDateFormats()
    {
        CultureInfo saved = CultureInfo.CurrentCulture;
        try
        {
            // Under de-DE, culture-dependent formatting would give "März" and dot separators, so
            // the exact English strings below show the formatting ignores the current culture.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            Assert.Equal(new DateTime(1970, 1, 1), clsLIBFunction.SecondToDateTime(0));
            DateTime dt = new DateTime(2025, 3, 5, 14, 7, 9);
            uint secs = clsLIBFunction.DateTimeToSecond(dt);
            // Local time is counted as if it were UTC, with no zone shift: 2025-01-01 is
            // 1735689600, plus 63 days (5443200) and 14:07:09 (50829) gives 1741183629.
            Assert.Equal(1741183629u, secs);
            Assert.Equal(dt, clsLIBFunction.SecondToDateTime(secs));
            // The extra 999 ms does not round up, so milliseconds are dropped rather than rounded.
            Assert.Equal(secs, clsLIBFunction.DateTimeToSecond(dt.AddMilliseconds(999)));
            Assert.Equal("05 Mar 2025", clsLIBFunction.DateFormat_dd_MMM_yyyy(dt));
            string full = clsLIBFunction.DateFormat_dd_MMM_yyyy_HH_mm_ss(dt);
            Assert.Equal("05 Mar 2025 14:07:09", full);
            // The long form must parse back to the same DateTime under en-US.
            Assert.Equal(dt, Convert.ToDateTime(full, new CultureInfo("en-US")));
        }
        finally
        {
            CultureInfo.CurrentCulture = saved;
        }
    }

    [Fact]
    public void FullNameLookups()
    {
        // Each status letter maps to its word, in the order the string lists them.
        Assert.Equal(new[] { "Pending", "Executed", "Submitted", "Rejected", "Cancelled" }, "PESRC".Select(clsLIBFunction.GetOrderAndTradeStatusFull));
        Assert.Equal(new[] { "Limit", "Market" }, "LM".Select(clsLIBFunction.GetOrderTypeFull));
        Assert.Equal(new[] { "Buy", "Sell" }, "BS".Select(clsLIBFunction.GetBuyOrSellFull));
        // BuildKey must give the same key whether the second part is passed as text or as a short.
        Assert.Equal(clsLIBFunction.BuildKey("GOLD", "1"), clsLIBFunction.BuildKey("GOLD", (short)1));
    }

    [Fact]
    public void ErrorTextFromDownloadedCodes()
    {
        // The two objects spell their property names in different case, so both can be read only
        // if the deserializer matches names case-insensitively.
        byte[] msg = clsStructOperation.CreateDynamicMessage((ushort)enumMessageCode.ErrorCodeDownload,
            Encoding.UTF8.GetBytes("[{\"code\":7,\"message\":\"Insufficient margin\"},{\"Code\":9,\"Message\":\"Market closed\"}]"));
        // The dictionary is static and shared, so it is emptied before the test and again at its
        // end.
        clsLIBGlobalVar.cDictErrorCode.Clear();
        foreach (clsErrorCode err in JsonClone.Deserialize<List<clsErrorCode>>(clsStructOperation.GetDynamicDataBytes(msg)))
            clsLIBGlobalVar.cDictErrorCode.TryAdd(err.Code, err);
        Assert.Equal("Insufficient margin", clsLIBFunction.GetErrorOrResonMessage(7));
        Assert.Equal("Market closed", clsLIBFunction.GetErrorOrResonMessage(9));
        // Both code 0 and an unknown code give an empty string, not an exception.
        Assert.Equal("", clsLIBFunction.GetErrorOrResonMessage(0));
        Assert.Equal("", clsLIBFunction.GetErrorOrResonMessage(12345));
        clsLIBGlobalVar.cDictErrorCode.Clear();
    }
}
