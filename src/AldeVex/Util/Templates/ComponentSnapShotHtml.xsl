<?xml version="1.0" encoding="utf-8"?>
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html"/>
  <xsl:template match="/ComponentSnapShot">
    <html>
      <body>
        <p>Component: <xsl:value-of select="ComponentID"/></p>
        <p>Time: <xsl:value-of select="TimeStamp"/></p>
        <img src="{ImageUrl}"/>
      </body>
    </html>
  </xsl:template>
</xsl:stylesheet>
