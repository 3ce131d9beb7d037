/*
 * Abstract base that makes each subclass supply a read-only Identifier string.
 */
namespace Licensing
{
    public abstract class IdentifierBase
    {
		public abstract string Identifier { get; }
	}
}
