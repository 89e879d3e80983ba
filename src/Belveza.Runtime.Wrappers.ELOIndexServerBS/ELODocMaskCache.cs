using System;
using System.Collections.Generic;
using System.Globalization;
using Belveza.Runtime.Wrappers.ELOIndexServerBS.Objects;

namespace Belveza.Runtime.Wrappers.ELOIndexServerBS
{
    /// <summary>
    /// The masks read through a wrapper, found again by number, name or GUID. A mask not read yet is read on
    /// first use; one that does not exist gives null.
    /// </summary>
    public class ELODocMaskCache
    {
        private readonly IELOIXWrapper m_wrapper;
        private readonly Dictionary<string, ELODocMask> m_masks = new Dictionary<string, ELODocMask>(StringComparer.OrdinalIgnoreCase);

        public ELODocMaskCache(IELOIXWrapper wrapper)
        {
            m_wrapper = wrapper;
        }

        public ELODocMask this[string maskNameOrIdOrGuid]
        {
            get
            {
                if (string.IsNullOrWhiteSpace(maskNameOrIdOrGuid))
                    return null;

                string key = new IdNameGuid(maskNameOrIdOrGuid).ToString();
                ELODocMask mask;
                if (m_masks.TryGetValue(key, out mask))
                    return mask;

                mask = m_wrapper.ReadMask(key);
                if (mask != null)
                {
                    m_masks[key] = mask;
                    m_masks[mask.Number.ToString(CultureInfo.InvariantCulture)] = mask;
                    if (!string.IsNullOrEmpty(mask.GUID)) m_masks[mask.GUID] = mask;
                    if (!string.IsNullOrEmpty(mask.Name)) m_masks[mask.Name] = mask;
                }
                return mask;
            }
        }

        public ELODocMask this[int maskNumber]
        {
            get { return this[maskNumber.ToString(CultureInfo.InvariantCulture)]; }
        }
    }
}
