/*
 * Abstract base that makes each derived component supply a read-only label.
 */
namespace Licensing
{
	public abstract class ComponentBase
	{
		public abstract string Label { get; }
	}
}
