/*
 * Exposes the most recent exception recorded by an implementing object.
 */
using System;

namespace ADCUnit.Units
{
    public interface IExceptionnable
    {
        Exception LastException { get; }
    }
}
