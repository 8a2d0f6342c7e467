/*
 * Pairs an algorithm's name with an untyped object for that algorithm; both are set through the
 * constructor and stay writable.
 */
using System;

namespace GateWay.Data
{
    public class AlgorithmInfo
    {
        public String AlgorithmName { get; set; }   
        public object AlgorithmItem { get; set; }   
        public AlgorithmInfo(String algorithmName, object algorithmItem)
        {
            AlgorithmName = algorithmName;
            AlgorithmItem = algorithmItem;
        }
    }
}
