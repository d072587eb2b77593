using System;

namespace gene
{
    public enum gene_proj_id { HT5 }

    /// <summary>Login record of the signed-in teacher, handed over by the host program.</summary>
    public class ies_set
    {
        public string login_id { get; set; }
        public string login_name { get; set; }
        public string login_picture { get; set; }
        public string id_token { get; set; }
        public string access_token { get; set; }
        public string school_now { get; set; }
        public string school_period_now { get; set; }
        /// <summary>JSON of HT_Remote.CoreService2Info: where the teaching service is.</summary>
        public string host_now { get; set; }
        public string teacher_uri { get; set; }
        public string teacher_sas { get; set; }
        public string school_uri { get; set; }
        public string school_sas { get; set; }
        public string school_sas_write { get; set; }
        public bool soklite { get; set; }
    }

    public class agent_channel
    {
        public string channel { get; set; }
        public string host { get; set; }
    }

    /// <summary>Settings of the classroom agent that the host program hands in.</summary>
    public class agent_set
    {
        public agent_channel channel { get; set; }
        public int sn_clientmax { get; set; }
    }
}
