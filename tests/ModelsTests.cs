/*
 * Unit tests of model and helper behaviour that build their objects directly, with no app run.
 * They cover the DimCap that a plate type sets, placeholder substitution by ToGenerateString, the
 * private GetInfo summary of a patient, the network-error flag of AsyncRun, and how LastActivity
 * chooses between the last visit and the measures' dates.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using Teltenix.Moss.Helper;
using Teltenix.Moss.Models;
using Xunit;

namespace Teltenix.Moss.Tests
{
    public class ModelsTests
    {
        /// <summary>
        /// Types 15 and 19 write 0.8 and 1.0. Type 7 must leave the 0.5 set beforehand, so that
        /// case passes only if nothing is written.
        /// </summary>
        [Theory]
        [InlineData(15, 0.8)]
        [InlineData(19, 1.0)]
        [InlineData(7, 0.5)] // other plate types keep the DimCap they had
        public void PlateType_SetsTheCellSize(byte plateType, double dimCap)
        {
            // DimCap is set before PlateType so the third case can tell an untouched value from a
            // written one.
            var s = new PlateSettings { DimCap = 0.5 };

            s.PlateType = plateType;

            Assert.Equal(dimCap, s.DimCap);
        }

        [Fact]
        public void ToGenerateString_ReplacesEveryKeyInDictionaryOrder_AndLeavesUnknownKeys()
        {
            var values = new Dictionary<string, string> { { "name", "Ann {unit}" }, { "unit", "kg" }, { "w", "70" } };

            // Trace: "{name}" becomes "Ann {unit}", then "{unit}" turns both that inserted text
            // and the template's own into "kg", then both "{w}" become "70". "{size}" has no key
            // and stays as it is.
            Assert.Equal("Ann kg: 70 kg, 70 {size}", "{name}: {w} {unit}, {w} {size}".ToGenerateString(values));
        }

        [Fact]
        public void GetInfo_ListsOnlyTheKnownValues()
        {
            // GetInfo is a non-public instance method, so it is reached through reflection.
            var getInfo = typeof(Patient).GetMethod("GetInfo", BindingFlags.Instance | BindingFlags.NonPublic);
            var saved = CultureInfo.CurrentCulture;
            // The invariant culture fixes the "42.5" decimal point and the "Mar" month name. The
            // finally block restores the previous culture for the other tests.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                var full = new Patient { Weight = 70, Size = 175, ShoeSize = 42.5f, Birthday = new DateTime(1980, 3, 12) };
                // Zero weight, size and shoe size and this birthday are expected to give no line
                // at all.
                var unset = new Patient { Birthday = new DateTime(1901, 12, 31) };

                Assert.Equal(Traduction.Traduire("weight") + " : 70 kg<br />" + Traduction.Traduire("size") + " : 175 cm<br />"
                             + Traduction.Traduire("shsize") + " : 42.5<br />" + Traduction.Traduire("birthday") + " : 12 Mar 1980<br />",
                             getInfo.Invoke(full, null));
                Assert.Equal("", getInfo.Invoke(unset, null));
            }
            finally { CultureInfo.CurrentCulture = saved; }
        }

        /// <summary>
        /// A subclass gives the test a way to call AsyncRun and get its TaskResult back.
        /// </summary>
        sealed class Loading : ViewModelExtended
        {
            public Task<TaskResult> Run(Func<Task> load) => AsyncRun(load, TaskOptions.DontHandleException);
        }

        [Fact]
        public async Task AsyncRun_ANetworkFailureOfAnAsyncLoad_IsANetworkError()
        {
            // Task.Yield makes the throw happen after the first await, so the failure reaches
            // AsyncRun through the returned task.
            var result = await new Loading().Run(async () => { await Task.Yield(); throw new WebException("no route to host"); });

            Assert.IsType<WebException>(result.Error);
            Assert.True(result.IsNetworkError);
        }

        [Fact]
        public void LastActivity_IsTheNewestMeasure_OrTheLastVisitWithoutMeasures()
        {
            var visit = new DateTime(2021, 1, 1);
            var newest = new DateTime(2022, 6, 1);
            var p = new Patient { LastVisit = visit };

            // Measures is still null here, and an empty list on the next lines must give the same
            // answer.
            Assert.Equal(visit, p.LastActivity);
            p.Measures = new List<Measure>();
            Assert.Equal(visit, p.LastActivity);
            p.Measures = new List<Measure>
            {
                new Measure { Date = new DateTime(2020, 5, 1) }, new Measure { Date = newest }, new Measure { Date = new DateTime(2021, 8, 1) },
            };
            // The newest date sits in the middle of the list, so the result cannot come from list
            // order.
            Assert.Equal(newest, p.LastActivity);
        }
    }
}
