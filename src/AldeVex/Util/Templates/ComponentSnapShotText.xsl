<?xml version="1.0" encoding="utf-8"?>
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="text"/>
  <xsl:template match="/ComponentSnapShot">
    <xsl:text>Component: </xsl:text><xsl:value-of select="ComponentID"/>
    <xsl:text>&#10;Time: </xsl:text><xsl:value-of select="TimeStamp"/>
    <xsl:text>&#10;Image: </xsl:text><xsl:value-of select="ImageUrl"/>
    <xsl:text>&#10;</xsl:text>
  </xsl:template>
</xsl:stylesheet>
