/*
 * One measurement: id, type, date, frequency, duration, note, number and the paths of the whitened
 * pictures.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Teltenix.Moss.Models
{
    public class Measure
    {
        public Guid Id { get; set; }
        /// <summary>
        /// Captures are skipped by Json.NET serialization, while CapturesDTO is written.
        /// </summary>
        [JsonIgnore]
        public List<Capture> Captures { get; set; }
        public string WhitePictureOne { get; set; }
        public string WhitePictureTwo { get; set; }
        public List<CaptureDTO> CapturesDTO { get; set; }
        public MeasureType Type { get; set; }
        public DateTime Date { get; set; }
        public int Freq { get; set; }
        public int Duration { get; set; }
        public string Note { get; set; }
        public int Num { get; set; }
    }
}
