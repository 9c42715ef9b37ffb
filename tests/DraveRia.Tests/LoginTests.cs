/*
 * Exercises NSSServer.Login and Relogin against the receiver box that SessionTestBase builds for
 * each test, plus two smaller checks of PMSystem's debug log and of NotificationManagerManaged.
 * Tests set properties on m_Box before calling Login, then read the control mode, moderator flags
 * and ConnectStatus back off m_Server. A scan result arrives through the default notification
 * manager, so it is gathered in a BlockingCollection and read with Take, which waits up to kWait.
 * ConnectStatus decides whether a repeat Login on the same server is accepted, so tests that log
 * in twice set it between calls.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using IxroVo;
using NSSModel;
using Xunit;

namespace DraveRia.Tests
{
    public class LoginTests : SessionTestBase
    {
        [Fact]
        public void ScannedReceiverLogsInWithItsModeratorState()
        {
            // The scan reports through a notification rather than a return value, so the handler
            // only queues the record and the test blocks on Take until it appears or the wait runs
            // out.
            BlockingCollection<BelongingsRecordManaged> found = new BlockingCollection<BelongingsRecordManaged>();
            NotificationManagerManaged.defaultNotificationManager().AddNotification("PM_Notification_Belongings_Scan_Status",
                delegate (Dictionary<string, object> info) { found.Add((BelongingsRecordManaged)info["RECORD"]); });
            // The box names another machine as moderator with conference control off, and the host
            // name is set so the scanned record's owner can be checked as ThisPC.
            m_Box.ModeratorID = "OtherPC";
            m_Box.ConferenceControlDisabled = true;
            PMSystem.GetDefaultPMSystem().SetHostName("ThisPC");

            PMSystem.GetDefaultPMSystem().StartScanBelongings();
            BelongingsRecordManaged record = Take(found);

            Assert.Equal("ThisPC", record.m_OwnerID);
            // Besides returning no error, the successful Login sets ConnectStatus to 0, keeps this
            // same record object as the current one and fills in its port.
            Assert.Equal(PMPlayerError.kPMSError_NoError, m_Server.Login(record));
            Assert.Equal(0, m_Server.ConnectStatus);
            Assert.Same(record, m_Server.GetCurrentLoginRecord());
            Assert.Equal(6618, record.m_Port);
            Assert.Equal(1, m_Server.CurrentControlMode);
            // Because ModeratorID names a different host, an admin exists but this client is not
            // it.
            Assert.True(m_Server.isAdminExist);
            Assert.False(m_Server.isAdm);
            Assert.True(m_Server.isConferenceControlDisable);
            Assert.Equal(5, m_Server.FeatureStatus);

            // The end of Logout (its handler needs WPF) is stood in for by its status; the next
            // box allows moderator control.
            m_Server.ConnectStatus = 1;
            m_Box.ConferenceControlDisabled = false;
            // The second Login reads the box's conference-control setting again instead of keeping
            // the value from the first login.
            Assert.Equal(PMPlayerError.kPMSError_NoError, m_Server.Login(record));
            Assert.False(m_Server.isConferenceControlDisable);
        }

        [Fact]
        public void BoxOlderThan10IsAskedWhetherAModeratorExists()
        {
            // Version 0.9 records take the path for older boxes: a moderator ID on the box gives
            // control mode 1, while a null ID gives mode 0 and no admin.
            m_Box.ModeratorID = "OtherPC";
            Assert.Equal(PMPlayerError.kPMSError_NoError, m_Server.Login(MakeRecord(0, 9)));
            Assert.Equal(1, m_Server.CurrentControlMode);
            Assert.False(m_Server.isConferenceControlDisable);

            // A new server is needed because m_Server is already connected and would refuse
            // another Login.
            NSSServer second = new NSSServer(null);
            m_Box.ModeratorID = null;
            Assert.Equal(PMPlayerError.kPMSError_NoError, second.Login(MakeRecord(0, 9)));
            Assert.Equal(0, second.CurrentControlMode);
            Assert.False(second.isAdminExist);
        }

        [Fact]
        public void LoginIsRefusedWithoutAReceiverOrWhileConnected()
        {
            // Before any Login there is no record for Relogin to reuse.
            Assert.Equal(PMPlayerError.INVALID_RECORD, m_Server.Relogin());

            BelongingsRecordManaged nowhere = MakeRecord(1, 3);
            // The .invalid top-level domain is reserved and never resolves, so Login reports the
            // peer unreachable and ConnectStatus stays 1.
            nowhere.m_Address = "receiver.invalid";
            Assert.Equal(PMPlayerError.kPMSError_PeerUnreachable, m_Server.Login(nowhere));
            Assert.Equal(1, m_Server.ConnectStatus);
            // A failed Login leaves no record behind for Relogin.
            Assert.Equal(PMPlayerError.INVALID_RECORD, m_Server.Relogin());

            LogIn();
            // Once connected, both Login and Relogin are refused, and the connection stays at
            // ConnectStatus 0.
            Assert.Equal(PMPlayerError.CANNOT_CONNECT, m_Server.Login(MakeRecord(1, 3)));
            Assert.Equal(PMPlayerError.CANNOT_CONNECT, m_Server.Relogin());
            Assert.Equal(0, m_Server.ConnectStatus);
        }

        [Fact]
        public void BoxWithALoginCodeLogsInOnlyWithThatCode()
        {
            // With this variable set, MakeRecord's default password 1234 is rejected and only a
            // record carrying 5678 gets in.
            Environment.SetEnvironmentVariable("IXROVO_RECEIVER_LOGIN_CODE", "5678");
            try
            {
                Assert.Equal(PMPlayerError.kPMSError_AuthenticationFailed, m_Server.Login(MakeRecord(1, 3)));
                Assert.Equal(1, m_Server.ConnectStatus);

                BelongingsRecordManaged record = MakeRecord(1, 3);
                record.m_Password = "5678";
                Assert.Equal(PMPlayerError.kPMSError_NoError, m_Server.Login(record));
                Assert.Equal(0, m_Server.ConnectStatus);
            }
            finally
            {
                // Clearing it in finally keeps the code from affecting later tests, which share
                // the process and run one at a time.
                Environment.SetEnvironmentVariable("IXROVO_RECEIVER_LOGIN_CODE", null);
            }
        }

        [Fact]
        public void DebugLogIsWrittenIntoAFolderItCreates()
        {
            // A random folder name that does not exist yet shows that PMSystem creates the log's
            // directory itself.
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            string logPath = Path.Combine(folder, "PMPlayer.log");
            new PMSystem(logPath);

            // The expected text shows the calling method's name put before the formatted message,
            // so "mode {0}" with 2 ends up as "DebugLogIsWrittenIntoAFolderItCreates: mode 2".
            PMSystem.OutputDebugMessage_F("mode {0}", 2);

            Assert.Contains("DebugLogIsWrittenIntoAFolderItCreates: mode 2", File.ReadAllText(logPath));
            Directory.Delete(folder, true);
        }

        [Fact]
        public void NotificationGoesToEachHandlerOfItsNameOnly()
        {
            // A new manager instead of the default one keeps this check apart from handlers that
            // other code has registered.
            NotificationManagerManaged notifications = new NotificationManagerManaged();
            List<string> received = new List<string>();
            notifications.AddNotification("A", delegate (Dictionary<string, object> info) { received.Add("A1 " + info["VALUE"]); });
            notifications.AddNotification("A", delegate (Dictionary<string, object> info) { received.Add("A2 " + info["VALUE"]); });
            notifications.AddNotification("B", delegate (Dictionary<string, object> info) { received.Add("B " + info["VALUE"]); });

            notifications.PostNotification("A", new Dictionary<string, object> { { "VALUE", 7 } });
            // C has no handler, so this post adds nothing; B's handler never runs, and both A
            // handlers run in the order they were added.
            notifications.PostNotification("C", new Dictionary<string, object> { { "VALUE", 8 } });

            Assert.Equal(new[] { "A1 7", "A2 7" }, received);
        }
    }
}
