/*
 * The tests build small preset-library trees in memory from a RootFolder and record every event
 * those trees raise as text lines. Each test then compares the tree's contents, folder paths or
 * the recorded lines with the expected ones, so both the structure and the order of notifications
 * are checked. The cases cover adding folders and presets, committing slot edits, locked folders,
 * moves, the traverser, batching and reading back the XML repository info. Events are subscribed
 * after setup, so the log holds only the steps under test.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;
using Daltetia.ModuleConfig;
using Xunit;

namespace Daltetia.Tests
{
    /// <summary>
    /// J19/J22/J23 preset libraries: the Daltetia.ModuleConfig folder tree that the library screens edit and
    /// the library files store; every change is reported so the views and the file follow it.
    /// </summary>
    public class ModuleConfigTests
    {
        /// <summary>Records the notifications of the folders (and of the root's tree) as short lines.</summary>
        static List<string> Watch(params Folder[] folders) => Watch(new List<string>(), folders);

        /// <summary>
        /// Appends to the log passed in, so several folders subscribed in turn share one list and
        /// their events keep their true order.
        /// </summary>
        static List<string> Watch(List<string> log, params Folder[] folders)
        {
            foreach (var folder in folders)
            {
                // Only the root raises Changed and SubItemsRemoved, so these are recorded just for
                // a RootFolder.
                if (folder is RootFolder root)
                {
                    root.Changed += (s, e) => log.Add("changed");
                    root.SubItemsRemoved += (s, e) => log.Add($"removed from {e.Folder.Name}: {string.Join(",", e.SubItems.Select(i => i.Name))}");
                }
                // The sender is the folder that raised the event; its name is logged, and for the
                // root that name is "default".
                folder.FolderAdded += (s, e) => log.Add($"folder added {((Folder)s).Name}/{e.Folder.Name}");
                folder.FolderRemoved += (s, e) => log.Add($"folder removed {((Folder)s).Name}/{e.Folder.Name}");
                folder.PresetAdded += (s, e) => log.Add($"preset added {((Folder)s).Name}/{e.PresetInfo.Name}");
                folder.PresetRemoved += (s, e) => log.Add($"preset removed {((Folder)s).Name}/{e.PresetInfo.Name}");
            }
            return log;
        }

        /// <summary>
        /// Presets are shown as Name#Slot so that tests can check slot numbers; folders are shown
        /// by name alone.
        /// </summary>
        static string[] Names(Folder folder) => folder.SubItems.Select(i => i is DriveModulePresetInfo p ? $"{p.Name}#{p.SlotNumber}" : i.Name).ToArray();

        [Fact]
        public void Library_tree_takes_folders_and_presets_and_reports_each_change_and_a_deferred_folder_only_when_told()
        {
            var root = new RootFolder();
            var log = Watch(root);

            var bass = root.AddFolder("Bass");
            Watch(log, bass);
            bass.AddPreset("Sub 18", 2, 41);
            // A deferred add puts the folder in the tree and raises the root's Changed, but no
            // FolderAdded until NotifyFolderAdded is called.
            var device = root.AddFolder("Device 1", deferNotification: true);

            Assert.Equal(new[] { "Bass", "Device 1" }, Names(root));
            Assert.Equal(new[] { "Sub 18#0" }, Names(bass));
            var preset = (DriveModulePresetInfo)bass.SubItems.Single();
            Assert.Same(root, preset.Root);
            Assert.Same(bass, preset.Parent);
            Assert.Equal(new Folder[] { root, bass }, bass.Path);
            // Each add reports its item and then one Changed. The deferred Device 1 shows only its
            // trailing "changed".
            Assert.Equal(new[] { "folder added default/Bass", "changed", "preset added Bass/Sub 18", "changed", "changed" }, log);

            log.Clear();
            // NotifyFolderAdded raises FolderAdded but no Changed of its own, as the expected log
            // shows.
            root.NotifyFolderAdded(device);
            bass.Remove(preset);
            // The second Remove finds nothing to remove and adds nothing to the log.
            bass.Remove(preset);
            Assert.Equal(new[] { "folder added default/Device 1", "preset removed Bass/Sub 18", "removed from Bass: Sub 18", "changed" }, log);
            Assert.Empty(bass.SubItems);
        }

        [Fact]
        public void Slot_replacement_and_removal_wait_for_commit_and_the_new_preset_keeps_the_slot_place()
        {
            var root = new RootFolder();
            var device = root.AddFolder("Device");
            device.AddPreset("One", 2, 1, 1);
            device.AddPreset("Two", 2, 2, 2);
            device.AddPreset("Three", 4, 3, 3);
            var log = Watch(root, device);
            var created = new DateTime(2020, 5, 1);

            // Arguments are name, output count, id, slot and creation date. The new preset
            // replaces slot 2 at once, but no event is raised.
            device.ReplacePresetNoCommit("New two", 4, 9, 2, created);
            device.RemoveNoCommit("Three", 3);
            // Slot 1 holds "One", not "Three", so this call matches nothing and "One" stays.
            device.RemoveNoCommit("Three", 1);

            Assert.Equal(new[] { "One#1", "New two#2" }, Names(device));
            // The list already shows the edits, while every notification waits for Commit.
            Assert.Empty(log);

            device.Commit();
            // Commit reports the pending edits in the order they were made, each removal followed
            // by its SubItemsRemoved, and ends with a single Changed.
            Assert.Equal(new[]
            {
                "preset removed Device/Two", "removed from Device: Two",
                "preset added Device/New two",
                "preset removed Device/Three", "removed from Device: Three",
                "changed",
            }, log);
            var replaced = (DriveModulePresetInfo)device.SubItems[1];
            Assert.Equal((9, 4, created), (replaced.Id, replaced.OutputCount, replaced.CreatedOn));

            log.Clear();
            // Nothing is pending now, yet Commit still raises Changed.
            device.Commit();
            Assert.Equal(new[] { "changed" }, log);

            // Slot 5 is empty, so there is nothing to replace; the exception carries the slot
            // number in its Data.
            var empty = Assert.Throws<InvalidOperationException>(() => device.ReplacePresetNoCommit("X", 2, 10, 5, created));
            Assert.Equal(5, empty.Data["slotNumber"]);
            // Slot 0 is out of range here, even though a preset added without a slot shows #0.
            Assert.Throws<ArgumentOutOfRangeException>(() => device.ReplacePresetNoCommit("X", 2, 10, 0, created));
            // Neither failed call changed the slots.
            Assert.Equal(new[] { "One#1", "New two#2" }, Names(device));
        }

        [Fact]
        public void Locked_folder_refuses_rename_add_and_remove_naming_the_folder_and_the_item()
        {
            var root = new RootFolder();
            var factory = root.AddFolder("Factory");
            var sub = factory.AddFolder("Sub");
            factory.AddPreset("Keep", 2, 5);
            var keep = factory.SubItems.OfType<DriveModulePresetInfo>().Single();
            factory.IsLocked = true;
            var log = Watch(root, factory);

            // The qualifier selects the library's own exception type over
            // System.UnauthorizedAccessException, since both namespaces are imported.
            var rename = Assert.Throws<ModuleConfig.UnauthorizedAccessException>(() => factory.Name = "Mine");
            Assert.Equal("Factory", rename.Data["folderName"]);
            var addPreset = Assert.Throws<ModuleConfig.UnauthorizedAccessException>(() => factory.AddPreset("New", 2, 6));
            // Each refusal records in Data the item it was about, here the preset's name and id.
            Assert.Equal(("New", 6), (addPreset.Data["presetName"], addPreset.Data["presetId"]));
            var addFolder = Assert.Throws<ModuleConfig.UnauthorizedAccessException>(() => factory.AddFolder("New"));
            Assert.Equal("New", addFolder.Data["subFolderName"]);
            var removeFolder = Assert.Throws<ModuleConfig.UnauthorizedAccessException>(() => factory.Remove(sub));
            Assert.Equal(("subfolder", "Sub"), (removeFolder.Data["action"], removeFolder.Data["subFolderName"]));
            var removePreset = Assert.Throws<ModuleConfig.UnauthorizedAccessException>(() => factory.Remove(keep));
            Assert.Equal(("preset", "Keep"), (removePreset.Data["action"], removePreset.Data["presetName"]));
            Assert.Throws<ModuleConfig.UnauthorizedAccessException>(() => factory.RemoveAll(new NodeBase[] { keep }));
            // Even the uncommitted removal checks the lock first.
            Assert.Throws<ModuleConfig.UnauthorizedAccessException>(() => factory.RemoveNoCommit("Keep", 0));

            Assert.Equal("Factory", factory.Name);
            Assert.Equal(new[] { "Sub", "Keep#0" }, Names(factory));
            // Every refused call left the folder unchanged and raised no event.
            Assert.Empty(log);

            factory.IsLocked = false;
            factory.Name = "Mine";
            Assert.Equal("Mine", factory.Name);
        }

        [Fact]
        public void Folder_moves_with_its_subtree_but_not_into_itself_a_locked_folder_or_another_library()
        {
            var root = new RootFolder();
            var a = root.AddFolder("A");
            var inner = a.AddFolder("Inner");
            var b = root.AddFolder("B");
            var locked = root.AddFolder("Locked");
            var lockedChild = locked.AddFolder("Child");
            locked.IsLocked = true;
            var other = new RootFolder().AddFolder("Other");
            var log = Watch(root, a, b);

            // Moving a folder into itself or into its own subfolder would cut the subtree off from
            // the root, so both are refused.
            Assert.Throws<InvalidOperationException>(() => a.MoveTo(a, "x"));
            Assert.Throws<InvalidOperationException>(() => a.MoveTo(inner, "x"));
            // The target is inside a locked folder, so the move is refused even though the target
            // itself is not locked.
            Assert.Throws<InvalidOperationException>(() => a.MoveTo(lockedChild, "x"));
            // Other belongs to a different RootFolder, and moves stay within one library.
            Assert.Throws<InvalidOperationException>(() => a.MoveTo(other, "x"));
            Assert.Empty(log);

            a.MoveTo(b, "A moved");

            // A move is reported as a removal from the old parent and an add under the new name,
            // then one Changed.
            Assert.Equal(new[] { "folder removed default/A", "folder added B/A moved", "changed" }, log);
            Assert.Equal(new[] { "B", "Locked" }, Names(root));
            // Path runs from the root down to the folder itself, so it shows that Inner moved
            // along with A.
            Assert.Equal(new Folder[] { root, b, a, inner }, inner.Path);
        }

        [Fact]
        public void Traverser_tests_the_start_folder_too_walking_up_and_down()
        {
            var root = new RootFolder();
            var master = root.AddFolder("Master");
            master.IsDeviceFolder = true;
            var device = master.AddFolder("Device");
            device.IsDeviceFolder = true;
            var plain = master.AddFolder("Plain");
            plain.AddFolder("Deep").IsDeviceFolder = true;
            var traverser = new FolderTraverser();

            // The start folder is tested first, so a device folder returns itself.
            Assert.Same(device, traverser.FirstOrDefaultAntecedent(device, f => f.IsDeviceFolder));
            Assert.Same(master, traverser.FirstOrDefaultAntecedent(plain, f => f.IsDeviceFolder));
            // The search walks up from the root, which has no ancestors and fails the test, so the
            // result is null.
            Assert.Null(traverser.FirstOrDefaultAntecedent(root, f => f.IsDeviceFolder));

            // Walking down includes the start folder and then visits in tree order: Master, its
            // child Device, then Deep under Plain.
            Assert.Equal(new[] { "Master", "Device", "Deep" }, traverser.Where(master, f => f.IsDeviceFolder).Select(f => f.Name));
            // Deep fails the test, so only the start folder Plain matches.
            Assert.Equal(new[] { "Plain" }, traverser.Where(plain, f => f.Name.StartsWith("P")).Select(f => f.Name));
        }

        [Fact]
        public void Batch_defers_the_changes_to_one_notice_at_the_outermost_end()
        {
            var root = new RootFolder();
            var changes = 0;
            root.Changed += (s, e) => changes++;

            root.BeginBatch();
            root.BeginBatch();
            root.AddFolder("A").AddPreset("P", 2, 1);
            root.EndBatch();
            // Batches nest: only the outermost EndBatch ends the batch.
            Assert.True(root.IsBatchActive);
            Assert.Equal(0, changes);
            root.EndBatch();
            Assert.False(root.IsBatchActive);
            // Both adds inside the batch come out as one Changed.
            Assert.Equal(1, changes);

            root.BeginBatch();
            root.EndBatch();
            // An EndBatch with no open batch is ignored, and a batch with no changes raises
            // nothing, so the count stays 1.
            root.EndBatch();
            Assert.Equal(1, changes);

            // With no batch open, a change is reported at once.
            root.AddFolder("B");
            Assert.Equal(2, changes);
        }

        [Fact]
        public void Repository_info_written_in_one_culture_reads_back_in_another_with_its_time_of_day()
        {
            var created = new DateTime(2024, 3, 5, 14, 30, 15);
            var serializer = new XmlSerializer(typeof(UserModuleConfigurationRepositoryInfo));
            var culture = Thread.CurrentThread.CurrentCulture;
            try
            {
                var text = new StringWriter();
                // Written under French culture, whose date format differs from the one used for
                // reading.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("fr-FR");
                serializer.Serialize(text, new UserModuleConfigurationRepositoryInfo { CreatedOn = created, CreatedBy = "me" });

                Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
                var info = (UserModuleConfigurationRepositoryInfo)serializer.Deserialize(new StringReader(text.ToString()));
                // A round trip under a different culture keeps the time of day as well as the
                // date.
                Assert.Equal(created, info.CreatedOn);

                // "D" is the long date pattern and has no time, so setting ProxyCreatedOn this way
                // leaves CreatedOn at midnight.
                info.ProxyCreatedOn = created.ToString("D");
                Assert.Equal(created.Date, info.CreatedOn);
            }
            finally { Thread.CurrentThread.CurrentCulture = culture; }
        }
    }
}
