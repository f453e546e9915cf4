/*
 * String keys for measure change, print and delete messages, shared as constants.
 */
using Teltenix.Moss.Models;

namespace Teltenix.Moss.Models.Messages
{
    public static class GenericMsg
    {
        public const string MeasureChanged = "MeasureChanged";
        public const string PrintMeasure = "PrintMeasure";
        public const string DeleteMeasure = "DeleteMeasure";
    }
}
