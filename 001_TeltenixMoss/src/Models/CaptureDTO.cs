/*
 * Flat form of a capture: one byte grid per frame plus media and board names.
 */
using System.Collections.Generic;

namespace Teltenix.Moss.Models
{
    public class CaptureDTO
    {
        public List<byte[,]> Frames { get; set; }
        public string Media { get; set; }
        public string Board { get; set; }
    }
}
