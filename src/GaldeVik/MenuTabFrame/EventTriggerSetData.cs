/*
 * Holds per-channel trigger settings for eight sample channels: each SampleCHPara carries an
 * enable flag and three optional comparisons (greater-or-equal, equal, less-or-equal) with their
 * thresholds, and EventTriggerSetData groups the eight together with an overall on switch and a
 * completion callback.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using GaldeVik.Protocol;
using GaldeVik.MenuTabControl;
using GaldeVik.GeneralService;
using GaldeVik.Properties;
using GaldeVik.ServoControls;


namespace GaldeVik.MenuTabFrame
{
    public class EventTriggerSetData
    {
        public bool IsEventTriggerSetOn { get; set; }
        /// <summary>
        /// Eight entries are created up front, one per channel, so callers can index 0 to 7 without
        /// null checks.
        /// </summary>
        public SampleCHPara[] SampleChSetParaArray = new SampleCHPara[]
            {
                new SampleCHPara(),
                new SampleCHPara(),
                new SampleCHPara(),
                new SampleCHPara(),
                new SampleCHPara(),
                new SampleCHPara(),
                new SampleCHPara(),
                new SampleCHPara(),
            };
        public Action TriggerComplete;
    }
    public class SampleCHPara
    {
        public bool IsEventTriggerSet { get; set; }
        public bool IsGreaterEqual { get; set; }
        public double GreatEqualData { get; set; }
        public bool IsEqual { get; set; }
        public double EqualData { get; set; }
        public bool IsLessEqual { get; set; }
        public double LessEqualData { get; set; }
    }
}
