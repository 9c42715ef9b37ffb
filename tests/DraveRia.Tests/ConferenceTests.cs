using System.Collections.Concurrent;
using System.Collections.Generic;
using IxroVo;
using NSSModel;
using Xunit;

namespace DraveRia.Tests
{
    public class ConferenceTests : SessionTestBase
    {
        [Fact]
        public void ModeratorSeesJoinersComeAndGoUntilControlIsGivenBack()
        {
            LogIn();
            m_Box.Join("OtherPC");
            BlockingCollection<string> changes = new BlockingCollection<string>();
            // State 0 marks an added joiner and 1 a removed one. The changes are queued so that
            // Take can wait up to kWait for each.
            m_Server.JoinersChanged += delegate (object sender, int state, Dictionary<string, object> changeList)
            {
                foreach (string id in changeList.Keys)
                    changes.Add(state + " " + id);
            };

            // While no password has been set, "admin" with an empty password gives 1. Joiners then
            // holds the joiner that came earlier and this host too.
            Assert.Equal(1, m_Server.EnableConferenceControl("admin", ""));
            Assert.Equal(1, m_Server.CurrentControlMode);
            Assert.True(m_Server.isAdm);
            Assert.True(m_Server.Joiners.ContainsKey("OtherPC"));
            Assert.True(m_Server.Joiners.ContainsKey(System.Net.Dns.GetHostName()));

            m_Box.Join("ThirdPC");
            Assert.Equal("0 ThirdPC", Take(changes));
            m_Box.Leave("OtherPC");
            Assert.Equal("1 OtherPC", Take(changes));
            Assert.False(m_Server.Joiners.ContainsKey("OtherPC"));

            // Giving control back returns 0, empties Joiners and clears the box's moderator.
            Assert.Equal(0, m_Server.DisableConferenceControl());
            Assert.Equal(0, m_Server.CurrentControlMode);
            Assert.False(m_Server.isAdm);
            Assert.Empty(m_Server.Joiners);
            Assert.Null(m_Box.ModeratorID);
        }

        [Fact]
        public void JoinersComeAndGoWithoutAJoinersChangedHandler()
        {
            LogIn();
            m_Server.EnableConferenceControl("admin", "");
            // Handlers added after NSSServer's are called after it, when it has returned.
            BlockingCollection<string> handled = new BlockingCollection<string>();
            CommandManagerManaged commands = PMSystem.GetDefaultPMSystem().m_PMPlayer.GetCommandManager();
            // These entries can arrive only after NSSServer's handler has returned, although
            // nothing listens to JoinersChanged.
            commands.AddCommandHandler("AddJoiner", delegate (Dictionary<string, object> InData, Dictionary<string, object> OutData) { handled.Add("0 " + InData["JoinerID"]); });
            commands.AddCommandHandler("RemoveJoiner", delegate (Dictionary<string, object> InData, Dictionary<string, object> OutData) { handled.Add("1 " + InData["JoinerID"]); });

            m_Box.Join("OtherPC");
            Assert.Equal("0 OtherPC", Take(handled));
            m_Box.Leave("OtherPC");
            Assert.Equal("1 OtherPC", Take(handled));
            Assert.False(m_Server.Joiners.ContainsKey("OtherPC"));
        }

        [Fact]
        public void ModeratorControlIsRefusedWithModeUnchanged()
        {
            LogIn();
            // A wrong password gives a negative result and leaves the mode at 0. Giving back
            // control that was never held gives -1.
            Assert.True(m_Server.EnableConferenceControl("admin", "wrong") < 0);
            Assert.Equal(0, m_Server.CurrentControlMode);
            Assert.False(m_Server.isAdm);
            Assert.Equal(-1, m_Server.DisableConferenceControl());

            // A second client logging in while the box names another moderator gets mode 1. It can
            // neither take control nor give it back, and its mode stays 1.
            NSSServer joiner = new NSSServer(null);
            m_Box.ModeratorID = "OtherPC";
            joiner.Login(MakeRecord(1, 3));
            Assert.Equal(-1, joiner.EnableConferenceControl("admin", ""));
            Assert.Equal(1, joiner.CurrentControlMode);
            Assert.True(joiner.DisableConferenceControl() < 0);
            Assert.Equal(1, joiner.CurrentControlMode);
        }

        [Fact]
        public void ModeratorPasswordIsSetAndReset()
        {
            LogIn();
            Assert.Equal(1, m_Server.EnableConferenceControl("admin", ""));
            // The old password comes first. Once a password is set, the empty one is refused and
            // the new one gives 0 instead of 1.
            Assert.Equal(0, m_Server.ChangeAdminPassword("", "5678"));
            m_Server.DisableConferenceControl();

            Assert.True(m_Server.EnableConferenceControl("admin", "") < 0);
            Assert.Equal(0, m_Server.EnableConferenceControl("admin", "5678"));

            // A reset brings back the empty password, so enabling gives 1 again.
            Assert.Equal(0, m_Server.ResetAdminPassword());
            m_Server.DisableConferenceControl();
            Assert.Equal(1, m_Server.EnableConferenceControl("admin", ""));
        }

        [Fact]
        public void ModeratorStartsAndStopsAnotherJoinersFeature()
        {
            LogIn();
            m_Box.Join("OtherPC");
            List<NSSFeature.FeatureID> incoming = new List<NSSFeature.FeatureID>();
            // A feature this client starts on another joiner must not raise JoinerFeatureIncoming,
            // so incoming stays empty.
            m_Server.JoinerFeatureIncoming += delegate (object sender, NSSFeature.FeatureID id, ref NSSFeature binding) { incoming.Add(id); };
            m_Server.EnableConferenceControl("admin", "");
            NSSJoiner other = (NSSJoiner)m_Server.Joiners["OtherPC"];
            BlockingCollection<int> states = new BlockingCollection<int>();
            other.FeatureStatusChanged += delegate (object sender, int oldValue, int newValue) { states.Add(newValue); };

            Assert.Equal(0, m_Server.StartJoinerFeature(other, new NSSScreenMirror()));
            Assert.Equal(1, Take(states));
            Assert.Equal(2, Take(states));
            Assert.Empty(incoming);

            Assert.Equal(0, m_Server.StopJoinerFeature(other, other.CurrentFeature));
            Assert.Equal(5, Take(states));
            Assert.Null(other.CurrentFeature);

            // Once the joiner's stop has returned, a cancel is this client's own again.
            FeatureStatusChangedEventHandler cancelOwn = delegate (object sender, int oldValue, int newValue)
            {
                if (newValue == 1)
                    m_Server.CancelOperation(-4);
            };
            m_Server.FeatureStatusChanged += cancelOwn;
            // A cancel from a status handler makes StartFeature return the code passed to
            // CancelOperation.
            Assert.Equal(-4, m_Server.StartFeature(new NSSScreenMirror()));
            m_Server.FeatureStatusChanged -= cancelOwn;

            FeatureStatusChangedEventHandler refuse = delegate (object sender, int oldValue, int newValue)
            {
                if (newValue == 1)
                    m_Server.CancelOperation(-5);
            };
            // A cancel while a joiner's feature starts returns that code and leaves the joiner at
            // status 5 with no feature.
            other.FeatureStatusChanged += refuse;
            Assert.Equal(-5, m_Server.StartJoinerFeature(other, new NSSScreenMirror()));
            Assert.Equal(5, other.FeatureStatus);
            Assert.Null(other.CurrentFeature);
            other.FeatureStatusChanged -= refuse;

            m_Server.DisableConferenceControl();
            // Once control is given back, starting a joiner's feature is refused with -1.
            Assert.Equal(-1, m_Server.StartJoinerFeature(other, new NSSScreenMirror()));
        }
    }
}
