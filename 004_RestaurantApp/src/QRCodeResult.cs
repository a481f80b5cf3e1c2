/*
 * Outcome of reading a QR code: which kind of code it was, the result for that kind, and the store
 * or transaction it led to.
 */
using System;
using RestaurantApp.Model;
using System.Runtime.Serialization;
namespace RestaurantApp
{
    [DataContract]
    public class QRCodeResult
    {
        public enum ErrorResult
        {
            QRCodeTable_OK = 0,
            QRCodeTable_Invalid = 1,
            QRCodeTable_Expired = 2,
            Store_OK = 3,
            Store_Invalid = 4,
            TransactionKiosque_OK = 5,
            TransactionKiosque_Invalid = 6,
            TransactionKiosque_needLogin = 7
        }


        public enum TypeResult
        {
            QRCodetable = 0 ,
            Store = 1 ,
            TransactionKiosque = 2
        }

        [DataMember]
        public ErrorResult Result { get; set; }
        
        [DataMember]
        public TypeResult Type { get; set; }

        /// <summary>
        /// Store and TransactionID lack DataMember, so they are left out when this contract is
        /// serialized.
        /// </summary>
        public StoreObject Store { get; set; }

        public long? TransactionID { get; set; }
    }
}
