<?xml version="1.0" encoding="utf-8"?>
<!-- DITA concept or task to XHTML, in its plainest working form (the original is not in the tree). Links the topic
     viewer follows: xlink:<file> for a cross-reference to another concept or task, internal:<id> for an anchor in
     the page, graphic:<file> for a picture, link:<id> for a help link. -->
<xsl:stylesheet version="1.0"
    xmlns:xsl="http://www.w3.org/1999/XSL/Transform"
    xmlns="http://www.w3.org/1999/xhtml"
    xmlns:helpers="urn:drumroll.dita-transform-helpers"
    exclude-result-prefixes="helpers">
  <xsl:output method="xml" indent="no" omit-xml-declaration="yes" />
  <xsl:param name="copyright" />
  <xsl:param name="productname" />
  <xsl:param name="productversion" />
  <xsl:param name="psllink" />
  <xsl:param name="csscontent" />
  <xsl:param name="lang" />

  <xsl:template match="/concept | /task">
    <html>
      <head>
        <title><xsl:value-of select="title" /></title>
        <style type="text/css"><xsl:value-of select="$csscontent" /></style>
      </head>
      <body>
        <h1><xsl:value-of select="title" /></h1>
        <div class="topiccontent">
          <xsl:apply-templates select="shortdesc | conbody | taskbody" />
        </div>
        <p class="footer">
          <a href="link:{$psllink}"><xsl:value-of select="$psllink" /></a>
          <br />
          <xsl:value-of select="concat($productname, ' ', $productversion)" />
          <br />
          <xsl:value-of select="$copyright" />
        </p>
      </body>
    </html>
  </xsl:template>

  <xsl:template match="conbody | taskbody | context | result | postreq | prereq | section | info | stepresult">
    <div class="{local-name()}"><xsl:apply-templates /></div>
  </xsl:template>
  <xsl:template match="section/title">
    <h2><xsl:apply-templates /></h2>
  </xsl:template>
  <xsl:template match="shortdesc | p | cmd">
    <p class="p"><xsl:apply-templates /></p>
  </xsl:template>
  <xsl:template match="ul | ol | li | b | i | dl | dt | dd">
    <xsl:element name="{local-name()}"><xsl:apply-templates /></xsl:element>
  </xsl:template>
  <xsl:template match="dlentry">
    <xsl:apply-templates />
  </xsl:template>
  <xsl:template match="steps">
    <ol class="steps"><xsl:apply-templates /></ol>
  </xsl:template>
  <xsl:template match="step">
    <li id="{@id}"><xsl:apply-templates /></li>
  </xsl:template>
  <xsl:template match="note">
    <div class="note {@type}"><xsl:apply-templates /></div>
  </xsl:template>
  <xsl:template match="xref[starts-with(@href, '#')]">
    <a href="internal:{substring-after(@href, '#')}"><xsl:apply-templates /></a>
  </xsl:template>
  <xsl:template match="xref[@scope = 'external']">
    <a href="{@href}"><xsl:apply-templates /></a>
  </xsl:template>
  <xsl:template match="xref">
    <a href="xlink:{@href}">
      <xsl:choose>
        <xsl:when test="normalize-space(.) != ''"><xsl:apply-templates /></xsl:when>
        <xsl:otherwise><xsl:value-of select="helpers:GetSectionTitle(string(@href), $lang)" /></xsl:otherwise>
      </xsl:choose>
    </a>
  </xsl:template>
  <xsl:template match="fig">
    <div class="fig"><xsl:apply-templates /></div>
  </xsl:template>
  <xsl:template match="fig/title">
    <p class="figtitle"><xsl:apply-templates /></p>
  </xsl:template>
  <xsl:template match="image">
    <a href="graphic:{@href}"><img src="{helpers:GetGraphicsFilePath(string(@href))}" alt="{alt}" /></a>
  </xsl:template>
  <xsl:template match="*">
    <xsl:value-of select="helpers:LogUnmatchedNode(local-name())" />
    <xsl:apply-templates />
  </xsl:template>
</xsl:stylesheet>
