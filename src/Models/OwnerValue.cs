/*
 * Declares the OwnerValue class, which has no members at all.
 */
namespace QUINModel
{
    public class OwnerValue
    {
    }
}
