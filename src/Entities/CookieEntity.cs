/*
 * Pairs a cookie value with its expiry date; an expiry that is never set stays DateTime.MinValue.
 */
using System;

namespace CYRINO.CORE.Entities
{
    public class CookieEntity
    {
        public string Value { get; set; }
        public DateTime ExpiryDate { get; set; }
    }
}
