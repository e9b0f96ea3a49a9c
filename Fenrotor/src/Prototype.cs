namespace Fenrotor
{
    #region OVERVIEW 

    //Prototype is the creational pattern and this class provides a simple and generalized means of
    //implementing this pattern in any application in C#.

    //The main advantage with this implementation of the Prototype Pattern is it allows you to make
    //a deep copy of an object without it implementing IClonable and can potentially allow older classes
    //that cannot be appropriately modified to benefit from this pattern.

    //There is a potential issue with regards its usage with respect to classes in embedded libraries that have private
    //members that are not as such... "serializable".

    #endregion

    #region NAMESPACES 
    //
    using System;
    using System.IO;
    using System.Runtime.Serialization;
    using System.Runtime.Serialization.Formatters.Binary;

    //

    #endregion

    /// <summary>
    /// Performs deep copy of an object with generalized serialization conventions
    /// </summary>
    public class Prototype
    {
        #region CLONE METHODS

        //Copies everything including the typename
        //Use sparingly - this method does not invoke the type's constructor
        public static object Clone(object master)
        {
            MemoryStream memstrm = new MemoryStream();
            BinaryFormatter binform = new BinaryFormatter();
            // Throws SerializationException if any object reachable from master is not marked
            // Serializable.
            binform.Serialize(memstrm, master);
            // Serialize leaves the stream at its end; without this rewind Deserialize finds no
            // data and throws.
            memstrm.Position = 0;
            return binform.Deserialize(memstrm);
        }

        //Utilizes the Serializable conventions to copy into a different object altogether
        //Use the functions below for other Clone methods
        public static T Clone<T>(T master)
        {
            //Generalized utility via binary serialization for object cloning
            //Class must be serializable or type cannot be handled in general

            using (var memstrm = new MemoryStream())
            {
                BinaryFormatter binform = new BinaryFormatter();
                binform.Serialize(memstrm, master);
                memstrm.Position = 0;
                // The cast holds because the stored type is master's runtime type.
                T cloned = (T)binform.Deserialize(memstrm);
                memstrm.Close();
                return cloned;
            }
        }

        //Clone object utilizing DataContractSerializer
        public static T CloneWithDataContract<T>(T source)
        {
            // Bound to the declared type T, so a derived runtime type that is not a known type
            // makes WriteObject throw.
            DataContractSerializer dcs = new DataContractSerializer(typeof(T));

            using (MemoryStream stream = new MemoryStream())
            {
                dcs.WriteObject(stream, source);
                // Rewind so ReadObject parses from the start.
                stream.Seek(0, SeekOrigin.Begin);
                return (T)dcs.ReadObject(stream);
            }
        }
        #endregion
    }
}
