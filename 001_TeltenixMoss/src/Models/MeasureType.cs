/*
 * Three measurement kinds: Static, Dynamic and Posturo.
 */
namespace Teltenix.Moss.Models

{
    public enum MeasureType
    {
        Static,
        Dynamic,
        Posturo
    }
}
