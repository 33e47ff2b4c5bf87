/*
 * Plain holder for an attribute type string and its values, with no behaviour.
 */
namespace GarvoLin.SignedData
{
    class Attribute
    {
        public string attrType;
        public object attrValues;

        public Attribute() { }
    }
}
