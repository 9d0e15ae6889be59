/*
 * A collection of cases carrying an id, a description and use-cases text.
 */
using System.Collections.Generic;

namespace ADCUnit.Units
{
    public interface ICases : ICollection<ICase>
    {
        string Id { get; }
        string Description { get; }
        string UseCases { get; }
    }
}
