/*
 * Exposes an HTML page's identifier, title and markup, extending IProvideHtml.
 */
using EvroRia.Interfaces;
using System;

namespace EvroRia.Help
{
    public interface IHtmlPage : IProvideHtml
    {
        String Identifier { get; }
        String Title { get; }
        String Html { get; }
    }
}
