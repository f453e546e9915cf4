/*
 * Holds a capture's Frame list with its media and board file names.
 */
using System.Collections.Generic;

namespace Teltenix.Moss.Models
{
    public class Capture
    {
        public List<Frame> Frames { get; set; }
        public string MediaFilename { get; set; }
        public string BoardFilename { get; set; }
    }
}
