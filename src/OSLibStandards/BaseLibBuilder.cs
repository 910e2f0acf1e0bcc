/*
 * Base of the builders that turn a node of a library's catalogue document into a library model
 * object (library, category, object, module, colour...).
 */
namespace OSLibStandards
{
    public abstract class BaseLibBuilder<T>
    {
        protected XMLNode _node;

        public BaseLibBuilder(XMLNode node)
        {
            _node = node ?? new XMLNode();
        }

        /// <summary>
        /// Builds the model object from the node.
        /// </summary>
        public abstract T GetLibModel();
    }
}
