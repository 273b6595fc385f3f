/*
 * Exercises the three LAN driver classes against a TcpListener that each test opens on a fresh
 * loopback port. The test accepts the driver's socket and then closes it, resets it or feeds it
 * data to provoke a loss, a local disconnect or a split read. SetUp and TearDown give every test
 * its own listener, and Port reads back the port the system chose. Waits such as Sleep, WaitOne
 * and polling Connected give the drivers' background reads time to see a close before the
 * assertions run.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using NUnit.Framework;
using global::CommunicationUnit.Drivers;
using global::CommunicationUnit.Exceptions;

namespace Tests.CommunicationUnit
{
    /// <summary>
    /// The LAN drivers (LanDriver3 for LAN, LANDriver2 for LAN-OLD, and LANDriver over the message
    /// handler) against a peer of the test's own on 127.0.0.1.
    /// </summary>
    public class DriverTests
    {
        /// <summary>
        /// Recreated by Listen before every test, so no test sees a connection left pending by
        /// another.
        /// </summary>
        private TcpListener peer;

        [SetUp]
        public void Listen()
        {
            // Port 0 lets the system pick a free port; Port reads it back after Start.
            peer = new TcpListener(IPAddress.Loopback, 0);
            peer.Start();
        }

        [TearDown]
        public void StopListening()
        {
            peer.Stop();
        }

        private int Port
        {
            get { return ((IPEndPoint)peer.LocalEndpoint).Port; }
        }

        [Test]
        public void LanReportsTheConnectionClosedByThePeer()
        {
            var driver = new LanDriver3("127.0.0.1", Port, false, 2000, 2000, 20, false);
            var lost = new ManualResetEvent(false);
            driver.ConnectionLost += message => lost.Set();
            Assert.IsTrue(driver.Init().IsSuccessful);
            try
            {
                // Closing the accepted socket at once is the peer-side close the driver must
                // notice; WaitOne allows up to 3000 ms for its read loop to raise ConnectionLost.
                peer.AcceptSocket().Close();

                Assert.IsTrue(lost.WaitOne(3000));
            }
            finally
            {
                // DeInit sits in finally so the driver is released even when the wait fails.
                driver.DeInit();
            }
        }

        [Test]
        public void LanOldSendOverABrokenConnectionReportsTheLoss()
        {
            LANDriver2 driver = LanOldWithBrokenConnection();
            string lost = null;
            driver.ConnectionLost += message => lost = message;

            driver.Send("/?!\r\n");

            Assert.IsNotNull(lost);
            driver.DeInit();
        }

        [Test]
        public void LanOldDeInitAfterASendOverABrokenConnectionCloses()
        {
            LANDriver2 driver = LanOldWithBrokenConnection();
            driver.Send("/?!\r\n");

            // Passing the method group makes DeInit itself run under DoesNotThrow, after the
            // failed Send has already broken the link.
            Assert.DoesNotThrow(driver.DeInit);
            Assert.IsFalse(driver.Connected);
        }

        /// <summary>A LAN-OLD driver whose peer has reset the connection.</summary>
        private LANDriver2 LanOldWithBrokenConnection()
        {
            var driver = new LANDriver2("127.0.0.1", Port, false, 2000, 2000, 20, false);
            Assert.IsTrue(driver.Init().IsSuccessful);
            Socket accepted = peer.AcceptSocket();
            // Linger on with a zero timeout makes Close send a reset instead of an orderly close;
            // the 200 ms sleep lets the reset arrive before the caller's Send.
            accepted.LingerState = new LingerOption(true, 0);
            accepted.Close();
            Thread.Sleep(200);
            return driver;
        }

        [Test]
        public void HandlerLanDeInitRaisesNoConnectionLost()
        {
            var driver = new LANDriver("127.0.0.1", Port, false, 2000, 2000);
            string lost = null;
            driver.ConnectionLost += message => lost = message;
            Assert.IsTrue(driver.Init().IsSuccessful);
            using (Socket accepted = peer.AcceptSocket())
            {
                // DeInit runs while the accepted socket is still open, so the close starts on the
                // driver side, which must raise no ConnectionLost.
                driver.DeInit();
            }
            // The closed link's late close events come in meanwhile, so they are seen here and do
            // not reach the next test's link through the handler's static LAN flag.
            Thread.Sleep(500);

            Assert.IsNull(lost);
        }

        [Test]
        public void HandlerLanReceiveUntilContainsEndsWhenTheConnectionDrops()
        {
            var driver = new LANDriver("127.0.0.1", Port, false, 2000, 2000);
            Assert.IsTrue(driver.Init().IsSuccessful);
            using (Socket accepted = peer.AcceptSocket())
            {
                // Two bytes without the "!" the later read waits for; disposing the socket then
                // closes the connection.
                accepted.Send(new byte[] { (byte)'/', (byte)'A' });
            }
            // Polls up to 50 × 100 ms = 5 s for the driver to notice the drop.
            for (int i = 0; i < 50 && driver.Connected; i++)
            {
                Thread.Sleep(100);
            }

            Exception thrown = null;
            int index;
            // The read runs on its own thread so that a hang is caught by Join and aborted instead
            // of blocking the test run.
            var reader = new Thread(() =>
            {
                try
                {
                    driver.ReceiveUntilContains(new[] { "!" }, out index);
                }
                catch (Exception e)
                {
                    thrown = e;
                }
            });
            reader.Start();
            if (!reader.Join(3000))
            {
                reader.Abort();
                Assert.Fail("ReceiveUntilContains still runs after the connection dropped");
            }
            // The read must end by throwing DriverUninitializedException, neither returning nor
            // hanging.
            Assert.IsInstanceOf<DriverUninitializedException>(thrown);
        }

        [Test]
        public void HandlerLanFindsAnEntrySplitAcrossTwoChunks()
        {
            var driver = new LANDriver("127.0.0.1", Port, false, 2000, 2000);
            Assert.IsTrue(driver.Init().IsSuccessful);
            try
            {
                using (Socket accepted = peer.AcceptSocket())
                {
                    accepted.Send(new byte[] { (byte)'A', (byte)'B' });
                    // The 300 ms gap makes the two sends arrive as separate chunks, so "BC" spans
                    // the boundary; the result must be the whole buffered text "ABCD".
                    Thread.Sleep(300);
                    accepted.Send(new byte[] { (byte)'C', (byte)'D' });
                    int index;
                    Assert.AreEqual("ABCD", driver.ReceiveUntilContains(new[] { "BC" }, out index));
                }
            }
            finally
            {
                driver.DeInit();
            }
        }
    }
}
