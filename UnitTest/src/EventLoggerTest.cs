/*
 * Tests EventLogger's common and recent event files for one job. Init creates a new temp main
 * folder for each test, and Cleanup deletes it. Common events start missing, are written, and then
 * grow only by texts they do not yet hold. Recent events are capped at MAX_RECENT_EVENTS, a
 * repeated text moves to the newest end, and the list can be read in either order. Multi-line
 * texts are stored as one line, and blank texts are not kept.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using dravevo;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace UnitTest
{
    /// <summary>
    /// The event texts dravevo.EventLogger keeps in files: common events (edited by the user)
    /// and recent events (the last texts saved).
    /// </summary>
    [TestClass]
    public class EventLoggerTest
    {
        private string folder;
        private EventLogger eventLogger;

        [TestInitialize]
        public void Init()
        {
            folder = Path.Combine(Path.GetTempPath(), "eventlogger_" + Path.GetRandomFileName());
            MainData mainData = DBTest.NewMainData(folder);
            eventLogger = new EventLogger("20240131154507", mainData, "127.0.0.1");
        }

        [TestCleanup]
        public void Cleanup()
        {
            if (Directory.Exists(folder)) Directory.Delete(folder, true);
        }

        [TestMethod]
        public void CommonEventsAreWrittenAndReadBack()
        {
            // the add-event window writes three placeholders when the file is missing
            Assert.IsFalse(File.Exists(eventLogger.CommonEventsFilepath));
            // With no file, the method returns false but still gives an empty list rather than
            // null.
            Assert.IsFalse(eventLogger.TryGetCommonEvents(out List<string> none));
            Assert.AreEqual(0, none.Count);
            eventLogger.WriteCommonEvents(new List<string> { "Custom event 1", "Custom event 2", "Custom event 3" });
            // The file lies at mainDirectoryPath/cfg/CommonEvents.txt.
            Assert.AreEqual(Path.Combine(folder, "cfg", "CommonEvents.txt"), eventLogger.CommonEventsFilepath);

            eventLogger.AddEventToCommonEvents("Pressure test");
            // "Custom event 2" is already present, so it is not added a second time.
            eventLogger.AddEventToCommonEvents("Custom event 2");
            Assert.IsTrue(eventLogger.TryGetCommonEvents(out List<string> events));
            CollectionAssert.AreEqual(new List<string> { "Custom event 1", "Custom event 2", "Custom event 3", "Pressure test" }, events);
        }

        [TestMethod]
        public void RecentEventsKeepTheLastTextsNewestLast()
        {
            // Adding MAX_RECENT_EVENTS + 5 texts drops Events 1 to 5, leaving Event 6 as the
            // oldest; newestFirst[1] being "Event 25" expects that last loop text to be Event 25.
            for (int i = 1; i <= EventLogger.MAX_RECENT_EVENTS + 5; i++) eventLogger.AddEventToRecentEvents("Event " + i);
            // a text saved again moves to the end
            eventLogger.AddEventToRecentEvents("Event 10");

            // Event 10 is removed from its old place, so the count stays at the cap.
            Assert.IsTrue(eventLogger.TryGetRecentEvents(false, out List<string> oldestFirst));
            Assert.AreEqual(EventLogger.MAX_RECENT_EVENTS, oldestFirst.Count);
            Assert.AreEqual("Event 6", oldestFirst.First());
            Assert.AreEqual("Event 10", oldestFirst.Last());
            Assert.AreEqual(1, oldestFirst.Count(x => x == "Event 10"));

            Assert.IsTrue(eventLogger.TryGetRecentEvents(true, out List<string> newestFirst));
            Assert.AreEqual("Event 10", newestFirst.First());
            Assert.AreEqual("Event 25", newestFirst[1]);
        }

        [TestMethod]
        public void MultiLineEventTextIsKeptAsOneLine()
        {
            // The line break becomes a single space, and the whitespace-only text is not stored.
            eventLogger.AddEventToRecentEvents("Pump 1" + Environment.NewLine + "stopped");
            eventLogger.AddEventToRecentEvents("   ");
            Assert.IsTrue(eventLogger.TryGetRecentEvents(false, out List<string> events));
            CollectionAssert.AreEqual(new List<string> { "Pump 1 stopped" }, events);
        }
    }
}
