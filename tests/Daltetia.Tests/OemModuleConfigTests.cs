/*
 * Builds OEM module preset objects by reflection with a distinct value in every property, then
 * checks that Clone and a Json.NET round trip give back equal values without sharing any object or
 * list. Filled and AssertCopied walk the same property tree in the same order, so one fills each
 * leaf and the other compares it at a readable path. Two further tests pin the Clone rule for FIR
 * points without taps and the entity-type rule of the channel affiliation attributes.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using Daltetia.Oem.ModuleConfig;
using Newtonsoft.Json;
using Xunit;

namespace Daltetia.Tests
{
    /// <summary>Daltetia.Oem.ModuleConfig: an OEM drive-module preset, copied whole and read from its JSON file.</summary>
    public class OemModuleConfigTests
    {
        /// <summary>Builds an object with every property set to its own value (two items in each collection).</summary>
        static object Filled(Type type, ref int seed)
        {
            // The seed rises before every leaf and every object, so no two leaves in one tree hold
            // the same value and a copy that swapped two properties would fail. Example: a first
            // string gets "s1" and an int after it gets 2.
            seed++;
            if (type == typeof(string)) return "s" + seed;
            if (type == typeof(int)) return seed;
            if (type == typeof(double)) return seed + 0.5;
            if (type == typeof(bool)) return true;
            if (type == typeof(DateTime)) return new DateTime(2020, 1, 1).AddDays(seed);
            if (type == typeof(double[])) return new[] { seed + 0.25, seed + 0.75 };
            // Any other type is made with its parameterless constructor, and a type without one
            // throws here, which fails the test.
            var made = Activator.CreateInstance(type);
            if (made is IList list)
            {
                // Only the first generic argument is read, so a list here is taken to have one
                // item type. Two items are added so that both count and order get checked.
                var itemType = type.GetGenericArguments()[0];
                list.Add(Filled(itemType, ref seed));
                list.Add(Filled(itemType, ref seed));
                return list;
            }
            // Every public property is set, so each one needs a setter; SetValue throws on a
            // property without one.
            foreach (var property in type.GetProperties())
                property.SetValue(made, Filled(property.PropertyType, ref seed));
            return made;
        }

        /// <summary>Every value equal, and no object or collection shared with the source.</summary>
        static void AssertCopied(object expected, object actual, string path)
        {
            // The path grows as the walk goes down, one property name or index at a time, so a
            // failure names the exact spot where a value was lost.
            Assert.True(actual != null, path + " is null");
            // Strings and value types are compared by value only; a shared string instance is
            // accepted because strings cannot be changed.
            if (expected is string || expected.GetType().IsValueType)
                Assert.True(Equals(expected, actual), path + ": " + expected + " became " + actual);
            else if (expected is double[] taps)
                Assert.True(taps.SequenceEqual((double[])actual), path + " differs");
            else
            {
                // Reaching this branch means a class or a list, which must be a separate instance
                // from the source's.
                Assert.False(ReferenceEquals(expected, actual), path + " is shared with the source");
                if (expected is IList list)
                {
                    var copy = (IList)actual;
                    Assert.True(list.Count == copy.Count, path + " count");
                    // Items are compared by position, so a copy that reorders a list fails even
                    // when it holds the same items.
                    for (var i = 0; i < list.Count; i++) AssertCopied(list[i], copy[i], path + "[" + i + "]");
                }
                else
                    foreach (var property in expected.GetType().GetProperties())
                        AssertCopied(property.GetValue(expected), property.GetValue(actual), path + "." + property.Name);
            }
        }

        [Fact]
        public void Clone_copies_every_setting_of_the_preset_and_shares_no_part_with_it()
        {
            var seed = 0;
            // Starting the seed at zero gives the same filled preset on every run.
            var preset = (NewOemExternalDriveModuleLibraryPreset)Filled(typeof(NewOemExternalDriveModuleLibraryPreset), ref seed);

            // The whole object graph is compared with its clone, so a property the clone leaves
            // out shows up as null or as a different value at its path.
            AssertCopied(preset, preset.Clone(), "preset");
        }

        /// <summary>
        /// A single space counts as blank here, so blank means whitespace, not only the empty
        /// string.
        /// </summary>
        [Theory]
        [InlineData(" ", true)]
        [InlineData("Linear phase", false)]
        public void Fir_point_without_taps_clones_to_a_reset_point_only_when_its_name_is_blank(string name, bool reset)
        {
            // Taps is left unset in both rows; only the name differs between them.
            var point = new OemExternalOutputFirEqPoint { Index = 4, FirName = name, IsFirHidden = true, Latency = 12, Length = 512 };

            var clone = (OemExternalOutputFirEqPoint)point.Clone();

            Assert.Null(clone.Taps);
            // The reset row expects index 0, an empty name, not hidden, zero latency and zero
            // length; the named row expects 4, the name, true, 12 and 512 kept as set.
            Assert.Equal(reset ? (0, "", false, 0, 0) : (4, name, true, 12, 512),
                (clone.Index, clone.FirName, clone.IsFirHidden, clone.Latency, clone.Length));
        }

        [Fact]
        public void Channel_affiliation_takes_only_entity_types_and_every_tag_of_the_config_is_one()
        {
            // Both constructors throw for a type that is not an entity: a string, and a preset
            // type.
            Assert.Throws<InvalidOperationException>(() => new OutputChannelAffiliationAttribute(typeof(string)));
            Assert.Throws<InvalidOperationException>(() => new InputChannelAffiliationAttribute(typeof(OemExternalPreset)));

            // Reading the attributes runs their constructors, so the scan builds every output tag
            // on every property in the assembly and checks the type each one holds. Only output
            // tags are scanned; input tags are covered by the constructor check above.
            var tags = typeof(OemExternalPreset).Assembly.GetTypes()
                .SelectMany(t => t.GetProperties())
                .SelectMany(p => p.GetCustomAttributes<OutputChannelAffiliationAttribute>());
            Assert.All(tags, tag => Assert.True(typeof(Daltetia.Data.EntityBase).IsAssignableFrom(tag.EntityType)));
        }

        [Fact]
        public void Preset_file_read_as_json_keeps_every_setting()
        {
            var seed = 0;
            var file = (OemExternalPreset)Filled(typeof(OemExternalPreset), ref seed);
            // The default serializer settings are used on both sides.
            var json = JsonConvert.SerializeObject(file);

            var read = JsonConvert.DeserializeObject<OemExternalPreset>(json);

            AssertCopied(file, read, "file");
            // Two channels went in. Json.NET adds to a list that already exists instead of
            // replacing it, so any items a constructor had put in first would show up here as
            // extra ones.
            Assert.Equal(2, read.Preset.OutputChannels.Count);
        }
    }
}
