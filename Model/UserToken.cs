/*
 * Declares the UserToken row type, which pairs a USERID with a TOKEN and its ADDTIME; ID is marked
 * DbKey.
 */
namespace Model
{
    using System;
    using Fdb.Common;

    /// <summary>
    /// UserToken:userToken
    /// </summary>
    public class UserToken
    {
        [DbKey]
        public Int64 ID { get; set; }
        public Int32? USERID { get; set; }
        public String TOKEN { get; set; }
        public DateTime? ADDTIME { get; set; }
    }
}
