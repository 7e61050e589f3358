/*
 * Sys_BaseSet table row in velroVikEntities. The percent and amount fields are decimals, the count
 * and day fields are ints, and defaultShopLogo is a string.
 */
namespace Model
{
    /// <summary>
    /// 基础设置
    /// </summary>
    public class Sys_BaseSet
    {
        public int id { get; set; }
        public int maxPacketCount { get; set; }
        public decimal seePercent { get; set; }
        public decimal sharePercent { get; set; }
        public decimal recommendPercent { get; set; }
        public decimal minWithAmount { get; set; }
        public decimal withFeePrecrnt { get; set; }
        public int recommendFrozenDays { get; set; }
        public string defaultShopLogo { get; set; }
    }
}
