/*
 * Fires an event topic, and when the broker throws EventTopicException, rethrows the first wrapped
 * subscriber exception instead, or rethrows the wrapper if it holds none.
 */
using Microsoft.Practices.CompositeUI;
using Microsoft.Practices.CompositeUI.EventBroker;
using System;

namespace LANNOLOR.Amelia.ResultView.UtilTools
{
    public static class EventTopicEx
    {
        public static void FireEx(this EventTopic eTopic, object sender, EventArgs e, WorkItem workItem, PublicationScope scope)
        {
            try
            {
                eTopic.Fire(sender, e, workItem, scope);
            }
            catch (EventTopicException eventex)
            {
                if (eventex.Exceptions.Count > 0)
                    throw eventex.Exceptions[0];
                throw;
            }
        }
    }
}
