<?xml version="1.0" encoding="utf-8"?>
<!-- Shows the cautions of a step from the caution library (Trees/caution-library.xml: caution[@id, @type] with
     caution-text[@lang] of an optional caption and a para) as HTML; embedded as EvroRia.Adr.caution-display.xsl.
     language: the text's language (en, fr-ca, es-mx; en where the caution has no text in it); cautionids: the ids
     to show, each between spaces; cautionimage, dangerimage, warningimage: the pictures of the three types. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-8" indent="yes" />
  <xsl:param name="language" select="'en'" />
  <xsl:param name="cautionids" select="' '" />
  <xsl:param name="cautionimage" />
  <xsl:param name="dangerimage" />
  <xsl:param name="warningimage" />

  <xsl:template match="/">
    <html>
      <head>
        <style type="text/css">
          body { font-family: Tahoma, Arial, sans-serif; font-size: 10pt; }
          .caption { font-weight: bold; }
          img { float: left; margin: 0 6px 6px 0; }
          div.caution { clear: both; margin-bottom: 8px; }
        </style>
      </head>
      <body>
        <xsl:for-each select="//caution[contains($cautionids, concat(' ', @id, ' '))]">
          <xsl:variable name="text" select="caution-text[@lang = $language] | caution-text[@lang = 'en'][not(../caution-text[@lang = $language])]" />
          <div class="caution">
            <xsl:choose>
              <xsl:when test="@type = 'danger'"><img src="{$dangerimage}" alt="Danger" /></xsl:when>
              <xsl:when test="@type = 'warning'"><img src="{$warningimage}" alt="Warning" /></xsl:when>
              <xsl:otherwise><img src="{$cautionimage}" alt="Caution" /></xsl:otherwise>
            </xsl:choose>
            <xsl:if test="$text/caption">
              <div class="caption"><xsl:copy-of select="$text[1]/caption/node()" /></div>
            </xsl:if>
            <div class="para"><xsl:copy-of select="$text[1]/para/node()" /></div>
          </div>
        </xsl:for-each>
      </body>
    </html>
  </xsl:template>
</xsl:stylesheet>
