/*
 * Carries a remote method call as an id, a method name, a return-method name and a parameter list,
 * and reads and writes it through a BMStream. WriteExternal and ReadExternal use the same field
 * order, so both ends of the wire must stay in step. Each parameter is wrapped in a BMParameter so
 * its type code travels with its value, and it is unwrapped again on read.
 */
namespace ObtaNo.IO
{
    public class BMInvoke : BMExternalisable
    {
        private int id;
        private string method;
        private object[] paramsList;
        /// <summary>
        /// Starts as an empty string, so a call written without setting ReturnMethod still encodes
        /// a zero-length name.
        /// </summary>
        private string returnMethod = "";

        public BMInvoke()
        {
        }

        public BMInvoke(int id, string method)
        {
            this.id = id;
            this.method = method;
            paramsList = new object[0];
        }

        public BMInvoke(int id, string method, object[] paramsList)
        {
            this.id = id;
            this.method = method;
            this.paramsList = paramsList;
        }

        public void ReadExternal(BMStream stream)
        {
            id = stream.ReadInt();
            method = stream.ReadUTF();
            returnMethod = stream.ReadUTF();
            int count = stream.ReadInt();
            // A count of zero or less leaves paramsList as it was. After the parameterless
            // constructor that means null, not an empty array.
            if (count > 0)
            {
                paramsList = new object[count];
                for (int i = 0; i < count; i++)
                {
                    BMParameter parameter = (BMParameter)stream.ReadObject();
                    paramsList[i] = parameter.Value;
                }
            }
        }

        public void WriteExternal(BMStream stream)
        {
            stream.WriteInt(id);
            stream.WriteUTF(method);
            stream.WriteUTF(returnMethod);
            // A null list is written as a count of zero, which ReadExternal reads back as no
            // parameters.
            if (paramsList != null)
            {
                stream.WriteInt(paramsList.Length);
                foreach (object param in paramsList)
                {
                    stream.WriteObject(new BMParameter(param));
                }
            }
            else
            {
                stream.WriteInt(0);
            }
        }

        public string Method
        {
            get { return method; }
            set { method = value; }
        }

        public string ReturnMethod
        {
            get { return returnMethod; }
            set { returnMethod = value; }
        }

        public int ID
        {
            get { return id; }
        }

        public object[] Params
        {
            get { return paramsList; }
            set { paramsList = value; }
        }
    }
}
