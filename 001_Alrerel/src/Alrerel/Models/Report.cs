/*
 * Read models for notification reports: a short list row, a full report with contact and response
 * counts and a breakdown per response with its recipients, and a group report listing several
 * notification reports under one send time, initiator and division. CompletedOn is nullable on
 * both report forms, and every count is a plain integer set from outside, with none derived from
 * another.
 */
using System;
using System.Collections.Generic;

namespace Alrerel.Models
{
    public class LiteReport
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public bool GroupNotification { get; set; }
        public DateTime SentOn { get; set; }
        /// <summary>
        /// Null means there is no completion time; a set value is the completion time.
        /// </summary>
        public DateTime? CompletedOn { get; set; }
    }

    public class Report
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public string Status { get; set; }
        public string AppendedMessage { get; set; }
        public string InitiatedBy { get; set; }
        public bool CanTerminate { get; set; }
        public DateTime SentOn { get; set; }
        public DateTime? CompletedOn { get; set; }
        public int TotalRecipients { get; set; }
        public int TotalContacted { get; set; }
        public int TotalNotContacted { get; set; }
        public int TotalResponded { get; set; }
        public int TotalNotResponded { get; set; }
        /// <summary>
        /// Starts empty, so a report with no responses enumerates to nothing instead of failing.
        /// </summary>
        public List<ReportResponse> Responses { get; set; } = new List<ReportResponse>();
    }

    public class ReportResponse
    {
        public string Id { get; set; }
        public string Text { get; set; }
        public string Color { get; set; }
        public int ResponseCount { get; set; }
        /// <summary>
        /// The percentage arrives as display text next to the raw ResponseCount and is not computed
        /// here.
        /// </summary>
        public string ResponsePercentageText { get; set; }
        public List<Recipient> Recipients { get; set; } = new List<Recipient>();
    }

    public class GroupReport
    {
        public DateTime TimeSent { get; set; }
        public ReportInitiator Initiator { get; set; }
        public string Division { get; set; }
        /// <summary>
        /// Starts null, unlike the lists in Report; check it before enumerating.
        /// </summary>
        public List<NotificationReport> NotificationReports { get; set; }
    }

    public class ReportInitiator
    {
        public string InitiatorName { get; set; }
    }

    public class NotificationReport
    {
        public string NotificationReportUUID { get; set; }
        public string Title { get; set; }
        public bool TimeClosedSpecified { get; set; }
    }
}
