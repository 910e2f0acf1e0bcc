/*
 * Declares an empty subclass that adds nothing to SectionTextInputHolder's behaviour.
 */
namespace RentaRa.Mode2d
{
    public class DP3_SectionTextInputHolder : SectionTextInputHolder
    {
    }
}
