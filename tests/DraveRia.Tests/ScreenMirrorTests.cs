/*
 * Covers how NSSServer starts, suspends, resumes and stops a feature, with NSSScreenMirror as the
 * feature. After LogIn, the GuiRecorder from SessionTestBase collects each feature name and state
 * that the playback controller reports, so a sent job shows up as a string such as
 * "kFeatureTypeDesktopFlag 1002". Tests often write FeatureStatus directly to reach the state the
 * next call needs. Refusals are checked by the return value and by FeatureStatus, CurrentFeature
 * and the feature's m_nSSServer being left as they were before the call.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using IxroVo;
using NSSModel;
using Xunit;

namespace DraveRia.Tests
{
    public class ScreenMirrorTests : SessionTestBase
    {
        /// <summary>
        /// Cancels from inside OnFeatureStart, showing that the cancel code becomes StartFeature's
        /// return value and that the start is rolled back.
        /// </summary>
        private class RefusingFeature : NSSFeature
        {
            public RefusingFeature() : base(FeatureID.kNSSFeature_ScreenMirror) { }

            public override void OnFeatureStart()
            {
                // m_nSSServer is already set when OnFeatureStart runs, which is how the feature
                // can reach the server here.
                m_nSSServer.CancelOperation(-7);
            }
        }

        [Fact]
        public void StartSendsTheTransferJobForThisClientsFeature()
        {
            LogIn();
            BlockingCollection<string> display = new BlockingCollection<string>();
            // Starting a mirror posts a display-config notification with mode, display and device;
            // extended mode with VIRTUAL1 arrives as "1 0 VIRTUAL1".
            NotificationManagerManaged.defaultNotificationManager().AddNotification("PM_Desktop_Config_Display",
                delegate (Dictionary<string, object> info) { display.Add(info["MODE"] + " " + info["DISPLAY"] + " " + info["DEVICE"]); });
            NSSScreenMirror mirror = new NSSScreenMirror();
            mirror.CurrentMode = NSSScreenMirror.MirrorMode.kSM_ExtendedMode;
            mirror.ExtendedDisplayName = "VIRTUAL1";

            // A successful start returns 0, sets FeatureStatus to 1, makes the mirror current and
            // links it back to the server.
            Assert.Equal(0, m_Server.StartFeature(mirror));

            Assert.Equal(1, m_Server.FeatureStatus);
            Assert.Same(mirror, m_Server.CurrentFeature);
            Assert.Same(m_Server, mirror.m_nSSServer);
            Assert.Equal("1 0 VIRTUAL1", Take(display));
            Assert.Equal("kFeatureTypeDesktopFlag 1002", Take(m_Gui.FeatureStates));
        }

        [Fact]
        public void StartIsRefusedWithoutSessionWhenBusyOrWhenTheFeatureCancels()
        {
            NSSScreenMirror mirror = new NSSScreenMirror();
            // Before login there is no session, so StartFeature returns -1.
            Assert.Equal(-1, m_Server.StartFeature(mirror));

            LogIn();
            RefusingFeature refusing = new RefusingFeature();
            // The code -7 comes back unchanged, and status, CurrentFeature and the feature's
            // server link all return to their values from before the start.
            Assert.Equal(-7, m_Server.StartFeature(refusing));
            Assert.Equal(5, m_Server.FeatureStatus);
            Assert.Null(m_Server.CurrentFeature);
            Assert.Null(refusing.m_nSSServer);

            // Cancelling from a FeatureStatusChanged handler as soon as the status reaches 1
            // aborts the start the same way: it returns -3 and FeatureStatus goes back to 5.
            m_Server.FeatureStatusChanged += delegate (object sender, int oldValue, int newValue)
            {
                if (newValue == 1)
                    m_Server.CancelOperation(-3);
            };
            Assert.Equal(-3, m_Server.StartFeature(mirror));
            Assert.Equal(5, m_Server.FeatureStatus);

            // FeatureStatus 2 alone, with no current feature, is enough for StartFeature to refuse
            // with -1.
            m_Server.FeatureStatus = 2;
            Assert.Equal(-1, m_Server.StartFeature(mirror));
        }

        [Fact]
        public void StartThatTheBoxRefusesPutsTheStatusBack()
        {
            LogIn();
            // Another joiner is given a running mirror first, so the box already has a feature
            // when this client starts its own.
            m_Box.Join("OtherPC");
            m_Server.EnableConferenceControl("admin", "");
            NSSJoiner other = (NSSJoiner)m_Server.Joiners["OtherPC"];
            BlockingCollection<int> otherStates = new BlockingCollection<int>();
            other.FeatureStatusChanged += delegate (object sender, int oldValue, int newValue) { otherStates.Add(newValue); };
            m_Server.StartJoinerFeature(other, new NSSScreenMirror());
            // The other joiner's status goes to 1 and then to 2 as its feature starts.
            Assert.Equal(1, Take(otherStates));
            Assert.Equal(2, Take(otherStates));
            NSSScreenMirror mirror = new NSSScreenMirror();

            // With Overwrite false the box refuses because a feature already exists; the error
            // comes back negated and the start is rolled back.
            int refused = m_Server.StartFeature(mirror, new Dictionary<string, object> { { "Overwrite", false } });
            Assert.Equal(-(int)PMPlayerError.kPMSError_PeerNotAccept_FeatureExist, refused);
            Assert.Equal(5, m_Server.FeatureStatus);
            Assert.Null(m_Server.CurrentFeature);
            Assert.Null(mirror.m_nSSServer);

            // With Overwrite true the start succeeds, and the other joiner's feature is moved to
            // status 5.
            Assert.Equal(0, m_Server.StartFeature(mirror, new Dictionary<string, object> { { "Overwrite", true } }));
            Assert.Equal(5, Take(otherStates));
            Assert.Equal("kFeatureTypeDesktopFlag 1002", Take(m_Gui.FeatureStates));
        }

        [Fact]
        public void SuspendResumeAndStopSendTheirJobsForTheRunningFeature()
        {
            LogIn();
            NSSScreenMirror mirror = new NSSScreenMirror();
            m_Server.StartFeature(mirror);
            Assert.Equal("kFeatureTypeDesktopFlag 1002", Take(m_Gui.FeatureStates));
            // SuspendFeature needs status 2, which the test sets itself; suspend sends job 1005
            // and resume sends 1002 again.
            m_Server.FeatureStatus = 2;

            Assert.Equal(0, m_Server.SuspendFeature(mirror));
            Assert.Equal("kFeatureTypeDesktopFlag 1005", Take(m_Gui.FeatureStates));
            // ResumeFeature needs status 3, and status is put back to 2 before stopping.
            m_Server.FeatureStatus = 3;
            Assert.Equal(0, m_Server.ResumeFeature(mirror));
            Assert.Equal("kFeatureTypeDesktopFlag 1002", Take(m_Gui.FeatureStates));
            m_Server.FeatureStatus = 2;

            Assert.Equal(0, m_Server.StopFeature(mirror));
            // Stop sets FeatureStatus to 4 by itself and sends job 1004.
            Assert.Equal(4, m_Server.FeatureStatus);
            Assert.Equal("kFeatureTypeDesktopFlag 1004", Take(m_Gui.FeatureStates));
        }

        [Fact]
        public void SuspendResumeAndStopGuards()
        {
            NSSScreenMirror mirror = new NSSScreenMirror();
            // With no session, all three calls return 0 and do nothing.
            Assert.Equal(0, m_Server.StopFeature(mirror));
            Assert.Equal(0, m_Server.SuspendFeature(mirror));
            Assert.Equal(0, m_Server.ResumeFeature(mirror));

            LogIn();
            // Logged in but with no current feature, stop still returns 0 and leaves the status at
            // 5.
            Assert.Equal(0, m_Server.StopFeature(mirror));
            Assert.Equal(5, m_Server.FeatureStatus);
            m_Server.CurrentFeature = mirror;
            // Suspend refuses any feature that is not the current one, and at status 5 both
            // suspend and resume of the current feature are refused.
            Assert.Equal(-1, m_Server.SuspendFeature(new NSSScreenMirror()));
            Assert.Equal(-1, m_Server.SuspendFeature(mirror));
            Assert.Equal(-1, m_Server.ResumeFeature(mirror));

            // Suspend at status 3 and resume at status 2 return 0 but send no job, as the empty
            // recorder shows.
            m_Server.FeatureStatus = 3;
            Assert.Equal(0, m_Server.SuspendFeature(mirror));
            m_Server.FeatureStatus = 2;
            Assert.Equal(0, m_Server.ResumeFeature(mirror));
            Assert.Empty(m_Gui.FeatureStates);
        }
    }
}
