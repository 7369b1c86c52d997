/*
 * Marks assertions that need no subscription; it adds nothing to BaseAssert.
 */
namespace IntegrationTests
{
    public abstract class BaseSimpleAssert : BaseAssert, ISimpleAssert
    {
    }
}
