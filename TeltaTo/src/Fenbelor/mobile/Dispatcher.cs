/*
 * Sends a remote call to a gateway over HTTP and returns its decoded result. invoke picks whether
 * calls run one at a time under a shared lock, then invokeImpl builds a binary request from a
 * header and each parameter encoded by Serializer. It POSTs the request, reads the reply up to its
 * Content-Length and decodes it with Serializer. The static counters add up the bytes of every
 * call.
 */
using System;
using System.IO;
using System.Net;

namespace Fenbelor.Mobile
{
	public class Dispatcher
	{
		
		/// <summary>
		/// When true, each request carries an "ix-m-type: socket" header and calls wait on myLock
		/// so only one runs at a time; when false, calls run in parallel.
		/// </summary>
		private static bool useSockets = false;
		private static byte TRANSPORT_VER = 1;
		public static long inData;
		public static long outData;

        private static object myLock = new object();
        public static bool UseSockets 
        {
            get { return useSockets; }
            set { useSockets = value;}
        }
        
        /// <summary>
        /// A WebException, such as a failed connection or an error HTTP status, becomes a plain
        /// Exception with a connection message; other exceptions, including one decoded from the
        /// reply, are thrown on.
        /// </summary>
        public static object invoke(string gateway, int serviceID, int methodID, object[] parameters)
        {
            try
            {
                if (useSockets)
                {
                    lock (myLock)
                    {
                        return invokeImpl(gateway, serviceID, methodID, parameters, useSockets);    
                    }
                }
                else
                    return invokeImpl(gateway, serviceID, methodID, parameters, useSockets);

            }
            catch(WebException)
            {
               throw new Exception("Internet/Network connection failed");
            }
            catch (Exception e)
            {
                throw e;
            }
            catch
            {
                throw new Exception("Internet/Network connection failed"); 
            }
        }

        private static object invokeImpl(string gateway, int serviceID, int methodID, object[] parameters, bool useSockets)
        {
            
            MemoryStream stream = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(stream);
            bw.Write(TRANSPORT_VER);
            bw.Write(serviceID);
            // methodID and the parameter count each go as one byte, so values above 255 wrap; the
            // header before the parameters is 1 + 4 + 1 + 1 = 7 bytes.
            bw.Write((byte)methodID);
            bw.Write((byte)parameters.Length);
            for (int i = 0; i < parameters.Length; i++)
            {
                byte[] tmp = Serializer.serialize(parameters[i]);
                bw.Write(tmp, 0, tmp.Length);
            }
            byte[] data = stream.ToArray();
            stream.Close();
            

             
            string[] gateWayStrArr = gateway.Split(':');
            Uri uri = new System.Uri("http://" + gateWayStrArr[0]+":"+gateWayStrArr[1]+"/");

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
            request.Method = "POST";

            request.ContentType = "application/octet-stream";
            request.ContentLength = data.Length;
            request.UserAgent = "IX-M";
            if(useSockets)
              request.Headers.Add("ix-m-type","socket");
            
            Stream str = request.GetRequestStream();
            str.Write(data, 0, data.Length);
            str.Close();
	    outData += data.Length;
               
            HttpWebResponse resp = (HttpWebResponse)request.GetResponse();
            Int64 length = resp.ContentLength;
	    inData += length;
            byte[] result = new byte[4096];
            
            Stream respStream = resp.GetResponseStream();
            MemoryStream tempStream = new MemoryStream();


            int totalLength = 0;
            // Reads in 4096-byte chunks until the stream ends or Content-Length is reached; for
            // 10000 bytes that is 4096, 4096 and 1808.
            int num = respStream.Read(result, 0, result.Length);
            while (num != 0 && totalLength < length)
            {
                totalLength += num;
                tempStream.Write(result, 0, num);
                num = respStream.Read(result, 0, result.Length);
            }

            respStream.Close();
            if (totalLength < length)
                throw new Exception("Incomplete data stream: expected: " + length + " read: " + totalLength);

            
            object res = Serializer.deserialize(tempStream.ToArray());
            // A reply tagged EXCEPTION decodes to an Exception instance, which is thrown here
            // instead of returned.
            if (res is Exception)
                throw (Exception)res;
            return res;
        }

    }
}
