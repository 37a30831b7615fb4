<?xml version="1.0" encoding="utf-8"?>
<!-- Renders the ADR troubleshooting report (DrumrollFile, see AdrReport.xsd) as HTML; embedded as
     EvroRia.Adr.TroubleshootingReport.xslt. StyleSheet: the CSS text to embed; ShowCodes: also list the fault codes
     of the connected ECUs; ShowComplete: the report of a finished session, with its result. The page ends in the
     anchor "bottomAnchor", to which the Previous Steps tab scrolls. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-8" indent="yes" />
  <xsl:param name="StyleSheet" />
  <xsl:param name="ShowCodes" select="false()" />
  <xsl:param name="ShowComplete" select="false()" />

  <xsl:template match="/DrumrollFile">
    <html>
      <head>
        <title><xsl:value-of select="AdfName" /></title>
        <style type="text/css"><xsl:value-of select="$StyleSheet" /></style>
      </head>
      <body>
        <h1><xsl:value-of select="AdfName" /></h1>
        <table class="Header">
          <tr><th>Description</th><td><xsl:value-of select="Description" /></td></tr>
          <tr><th>Identifier</th><td><xsl:value-of select="Identifier" /></td></tr>
          <tr><th>ADF version</th><td><xsl:value-of select="AdfVersion" /></td></tr>
          <tr><th>Author</th><td><xsl:value-of select="Author" /></td></tr>
          <tr><th>Date</th><td><xsl:value-of select="Date" /></td></tr>
          <tr><th>Tool version</th><td><xsl:value-of select="ToolVersion" /></td></tr>
          <xsl:if test="$ShowComplete">
            <tr><th>Result</th><td><xsl:value-of select="Result[1]" /></td></tr>
          </xsl:if>
        </table>
        <xsl:if test="$ShowCodes">
          <h2>Fault codes</h2>
          <table class="Codes">
            <tr><th>ECU</th><th>Code</th><th>Active</th><th>Stored</th></tr>
            <xsl:for-each select="Channels/Channel/FaultCodes/FaultCode">
              <tr>
                <td><xsl:value-of select="../../EcuName" /></td>
                <td><xsl:value-of select="@Code" /></td>
                <td><xsl:value-of select="Active" /></td>
                <td><xsl:value-of select="Stored" /></td>
              </tr>
            </xsl:for-each>
          </table>
        </xsl:if>
        <h2>Steps</h2>
        <table class="Steps">
          <xsl:apply-templates select="Channels/following-sibling::*" />
        </table>
        <a id="bottomAnchor" name="bottomAnchor"></a>
      </body>
    </html>
  </xsl:template>

  <!-- One row a step: its kind, what it showed or measured, and its result. -->
  <xsl:template match="*">
    <tr>
      <th><xsl:value-of select="local-name()" /></th>
      <td>
        <xsl:for-each select="text()[normalize-space()] | *[local-name() != 'Result']">
          <div><xsl:apply-templates select="." mode="content" /></div>
        </xsl:for-each>
      </td>
      <td class="Result"><xsl:value-of select="Result" /></td>
    </tr>
  </xsl:template>

  <xsl:template match="text()" mode="content">
    <xsl:value-of select="." />
  </xsl:template>

  <xsl:template match="br" mode="content">
    <br />
  </xsl:template>

  <xsl:template match="*" mode="content">
    <xsl:if test="@name"><xsl:value-of select="@name" />: </xsl:if>
    <xsl:for-each select="@*[local-name() != 'name']">
      <xsl:value-of select="local-name()" />=<xsl:value-of select="." /><xsl:text> </xsl:text>
    </xsl:for-each>
    <xsl:for-each select="node()">
      <xsl:apply-templates select="." mode="content" />
      <xsl:text> </xsl:text>
    </xsl:for-each>
  </xsl:template>
</xsl:stylesheet>
