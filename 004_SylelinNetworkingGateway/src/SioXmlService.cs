namespace Sylelin.Networking.Gateway
{
    /// <summary>
    /// XPaths into the sio part of SYLELIN-XML messages (prefix sio = ".../sylelin-xml/StandardInformationObject",
    /// msg = ".../sylelin-xml/Message"). A verification response carries one item per partner and service:
    /// <code>
    /// &lt;msg:SYLELIN-XML&gt; ... &lt;msg:Response&gt; ... &lt;msg:Data&gt;
    ///   &lt;sio:verification_response_sequence&gt;
    ///     &lt;sio:item&gt;
    ///       &lt;sio:partner_aet&gt;STORESCP&lt;/sio:partner_aet&gt;&lt;sio:service&gt;Storage&lt;/sio:service&gt;
    ///       &lt;sio:error_message/&gt;  (only when the partner did not answer)
    ///       &lt;sio:result_sequence&gt;
    ///         &lt;sio:item&gt;1.2.840.10008.5.1.4.1.1.7&lt;sio:transfer_syntax_sequence&gt;&lt;sio:item&gt;1.2.840.10008.1.2&lt;/sio:item&gt;&lt;/sio:transfer_syntax_sequence&gt;&lt;/sio:item&gt;
    ///       &lt;/sio:result_sequence&gt;
    ///     &lt;/sio:item&gt;
    ///   &lt;/sio:verification_response_sequence&gt;
    /// &lt;/msg:Data&gt; ...
    /// </code>
    /// </summary>
    public static class SioXmlService
    {
        public const string VERIFICATION_RESPONSE_SEQUENCE_ITEM_NODE_PATH = "//sio:verification_response_sequence/sio:item";
    }
}
