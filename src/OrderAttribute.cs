/*
 * Orders step methods: lower numbers run first, all before unmarked methods.
 */
using System;

namespace MelreLia
{
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    public class OrderAttribute : Attribute
    {
        public int Order { get; }

        public OrderAttribute(int order)
        {
            Order = order;
        }
    }

}
