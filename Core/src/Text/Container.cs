/*
 * A node holding an ordered, observable list of child nodes. Disposing it releases its own
 * resources first and then disposes each child.
 */
using ReactiveUI;

namespace Core.Text
{
    public class Container : Node
    {
        public ReactiveList<Node> Children { get; } = new ReactiveList<Node>();

        protected override void DoDispose(bool finalize)
        {
            base.DoDispose(finalize);

            // Each child is disposed with the same finalize flag that the container received.
            foreach (var child in Children)
            {
                child.Dispose(finalize);
            }
        }
    }
}
