/*
 * Exception type with only a parameterless constructor and no message.
 */
using System;

namespace WordAddInBase
{
    public class ValbenixLicenseExcetpion:System.Exception
    {
        public ValbenixLicenseExcetpion()
            : base()
        { 
        
        }
    }
}
