/*
 * Plain data holder pairing a text with a BoardMsgType.
 */
using System;

namespace Teltenix.Moss.Models
{
    public class BoardMsg
    {
        public string Text { get; set; }
        public BoardMsgType Type { get; set; }
    }
}
