/*
 * Sampling-period codes stored in a byte. Each Description gives the period as 0.4 + 0.4·2^n ms;
 * for example, Period3 is 0.4 + 3.2 = 3.6 ms and Period15 is 0.4 + 13107.2 = 13107.6 ms. Only
 * Period0 to Period4 are marked Browsable. Undefined = 0xFF sits outside the range 0–15.
 */
using System.ComponentModel;

namespace AutotuningModule.AtCommand
{
    public enum DataSamplingPeriodTypes : byte
    {
        [Browsable(true), Description("0.8㎳")] Period0,
        [Browsable(true), Description("1.2㎳")] Period1,
        [Browsable(true), Description("2.0㎳")] Period2,
        [Browsable(true), Description("3.6㎳")] Period3,
        [Browsable(true), Description("6.8㎳")] Period4,
        [Browsable(false), Description("13.2㎳")] Period5,
        [Browsable(false), Description("26.0㎳")] Period6,
        [Browsable(false), Description("51.6㎳")] Period7,
        [Browsable(false), Description("102.8㎳")] Period8,
        [Browsable(false), Description("205.2㎳")] Period9,
        [Browsable(false), Description("410.0㎳")] Period10,
        [Browsable(false), Description("819.6㎳")] Period11,
        [Browsable(false), Description("1638.8㎳")] Period12,
        [Browsable(false), Description("3277.2㎳")] Period13,
        [Browsable(false), Description("6554.0㎳")] Period14,
        [Browsable(false), Description("13107.6㎳")] Period15,

        [Browsable(false), Description("Undefined")] Undefined = 0xFF,
    }
}
