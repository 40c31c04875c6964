using System;
using Bridatec.Data.Enums.Base;
using System.ComponentModel.DataAnnotations.Schema;

namespace Bridatec.Data.Enums
{
    /// <summary>
    /// Each field is one model entry: a fixed Guid id, a code string, and a provider interface id.
    /// Three entries (mistral_7b, gemma_2b, gemma_7b) share one provider id, so they are served by
    /// the same interface. The ids are fixed literals, so changing one breaks the link to any
    /// stored value that holds the old id.
    /// </summary>
    public class AIModelEnum : EnumBase
    {
        // Dokümantasyon: Gemini Pro Modeli
        public CodeListParam gemini_pro = new CodeListParam(Guid.Parse("0da66438-2921-4adc-891c-1fd612f6d6d9"), "gemini_pro", "e230c562-e49b-47ec-a452-c774cd9ecdd9");  // TR: Gemini Pro 

        // Dokümantasyon: Mistral 7B Modeli
        public CodeListParam mistral_7b = new CodeListParam(Guid.Parse("7d8501e2-7fa1-4b18-afdf-6486a9fef653"), "mistral_7b", "17ea2f5d-df95-42c6-ac05-7934d00ed98a");  // TR: Mistral 7B

        // Dokümantasyon: Gemma 2B Modeli
        public CodeListParam gemma_2b = new CodeListParam(Guid.Parse("d8aad646-382b-4fef-9c22-ae1e3e920acc"), "gemma_2b", "17ea2f5d-df95-42c6-ac05-7934d00ed98a");  // TR: Gemma 2B

        // Dokümantasyon: Gemma 7B Modeli
        public CodeListParam gemma_7b = new CodeListParam(Guid.Parse("dac1b2d9-9c03-4124-8985-cfe30be90add"), "gemma_7b", "17ea2f5d-df95-42c6-ac05-7934d00ed98a");  // TR: Gemma 7B

        // Dokümantasyon: GPT-4-1106-Preview Modeli
        public CodeListParam gpt_4_1106_preview = new CodeListParam(Guid.Parse("f0ceee66-064d-4d67-9150-2c8e83d8f817"), "gpt_4_1106_preview", "eda09e6b-99f5-495d-978f-76b5013e1dc7");  // TR: GPT-4-1106-Preview

        /// <summary>
        /// AI Modeli Enum
        /// TR: AI Modeli Enum
        /// </summary>
        public AIModelEnum() : base(Guid.Parse("996d7049-9012-4ec8-ab21-b6989e7aad25"), "AIModel") { }
    }
}
