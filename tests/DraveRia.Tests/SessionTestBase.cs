/*
 * Shared setup for the session tests: the constructor resets the default PMSystem and builds a
 * server, and helpers make login records, log in with a GUI recorder attached, and wait for
 * reports that arrive asynchronously.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using IxroVo;
using NSSModel;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DraveRia.Tests
{
    /// <summary>
    /// Each test gets a new PMSystem, so a new engine player and receiver box, and a new NSSServer.
    /// </summary>
    public abstract class SessionTestBase
    {
        /// <summary>
        /// Upper bound for each Take; a missing report fails the test after 10 seconds instead of
        /// hanging it.
        /// </summary>
        protected static readonly TimeSpan kWait = TimeSpan.FromSeconds(10);
        protected readonly NSSServer m_Server;
        protected readonly ReceiverBox m_Box;
        /// <summary>
        /// Stays null until LogIn runs, so tests that read FeatureStates must log in first.
        /// </summary>
        protected GuiRecorder m_Gui;

        protected SessionTestBase()
        {
            // Releasing first drops the previous test's system, so the box read below belongs to
            // the PMSystem built for this test.
            PMSystem.ReleaseDefaultPMSystem();
            new PMSystem(null);
            m_Server = new NSSServer(null);
            m_Box = PMSystem.GetDefaultPMSystem().m_PMPlayer.Receiver;
        }

        protected BelongingsRecordManaged MakeRecord(uint Major, uint Minor)
        {
            BelongingsRecordManaged record = new BelongingsRecordManaged();
            // The owner is the real host name, and the password 1234 is the one that tests with a
            // login code expect to be rejected.
            record.m_Address = m_Box.Address;
            record.m_OwnerID = System.Net.Dns.GetHostName();
            record.m_Password = "1234";
            record.m_MajorVersion = Major;
            record.m_MinorVersion = Minor;
            return record;
        }

        /// <summary>
        /// Logs in, then takes the engine's reports in place of NSSServer, whose handlers need WPF.
        /// </summary>
        protected void LogIn()
        {
            Assert.Equal(PMPlayerError.kPMSError_NoError, m_Server.Login(MakeRecord(1, 3)));
            m_Gui = new GuiRecorder();
            // Setting the GUI delegate sends every feature state to m_Gui, where tests read each
            // one as "name state".
            m_Server.PlaybackController.SetGUIDelegate(m_Gui);
        }

        protected static T Take<T>(BlockingCollection<T> Received)
        {
            T item;
            // TryTake blocks until an item arrives or kWait runs out, and the assert message
            // reports which of the two happened.
            Assert.True(Received.TryTake(out item, kWait), "nothing arrived");
            return item;
        }
    }

    public class GuiRecorder : IPMPBCGUIDelegate
    {
        public readonly BlockingCollection<string> FeatureStates = new BlockingCollection<string>();

        public void OnFeatureStatusChanged(string FeatureName, object FeatureHandle, int State, Dictionary<string, object> Info)
        {
            FeatureStates.Add(FeatureName + " " + State);
        }

        public void OnPBCStatusChanged(object PBCHandle, int State, Dictionary<string, object> Info)
        {
        }

        /// <summary>
        /// Always allowing a start leaves the server and the box to decide whether a feature
        /// actually starts.
        /// </summary>
        public bool CanFeatureStart(string FeatureName)
        {
            return true;
        }
    }
}
