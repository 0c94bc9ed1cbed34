/*
 * Wraps a single key or a list of keys; the list starts empty rather than null.
 */
using System.Collections.Generic;

namespace Weltenex.Saas.Dtos
{
    public class KeyDto<TKey>
    {
        public TKey Id { get; set; }
    }

    public class ListKeyDto<TKey>
    {
        public List<TKey> Ids { get; set; } = new();
    }
}
