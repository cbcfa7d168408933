/*
 * Declares a partial class whose only member here is an empty parameterless constructor.
 */
namespace dematconfirmation
{
    public partial class dematconf : System.Object
    {
        public dematconf()
        {
        }
    }
}
