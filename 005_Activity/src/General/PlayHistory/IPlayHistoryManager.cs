/*
 * Lists and saves home results; Save returns a string, and OnNewData signals new data.
 */
using System;
using System.Collections.Generic;
using Jaltador.Serializable;

namespace General.PlayHistory
{
    public interface IPlayHistoryManager
    {
        List<HomeResult> GetResults();
        string Save(HomeResult value);
        event Action OnNewData;
    }
}
