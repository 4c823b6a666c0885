/*
 * Builds an exercise options request from a playing side, a stance and left and right ranges of
 * motion, fills the common request items, and posts it through PostExerciseOptions.
 * SetExerciseOptionsCommand uses the same request and response types but takes a prebuilt request
 * instead.
 */
using General.Debugging;
using OBTENEX.Portal.Contract.WCFModels;
using OBTENEX.Portal.Lib;
using System;

// ReSharper disable once CheckNamespace
namespace WCF.Commands
{
    /// <summary>
    /// Stores which sides and stance the patient is using in the online patient portal.
    /// </summary>
    public class SetExerciseOptionsOnlineCommand : WebCommand<WCFSetExerciseOptionsRequest, WCFPingResponse>
    {
        public SetExerciseOptionsOnlineCommand(SimpleSide playingSide, SimpleStance stance,
            SimpleRangeOfMotion rangeOfMotionLeft, SimpleRangeOfMotion rangeOfMotionRight)
        {
            // All four settings go into a single request, and none of them is optional.
            Request = new WCFSetExerciseOptionsRequest
            {
                PlayingSide = playingSide,
                Stance = stance,
                RangeOfMotionLeft = rangeOfMotionLeft,
                RangeOfMotionRight = rangeOfMotionRight
            };
            SetUpRequestCommonItems(Request);
        }

        protected override Result ProcessItem()
        {
            Response = Request.PostExerciseOptions();
            return new Result(Response);
        }

        public override string ToString()
        {
            var requestAsXmlString = DebugUtils.GetSerializableClassAsXml_sensitive(Request);
            // The stance is printed ahead of the XML dump, so it shows on the first log line.
            return $"{Name}: {Request.Stance}{System.Environment.NewLine}{requestAsXmlString}";
        }
    }
}
